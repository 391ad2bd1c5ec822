/*
 * Opens links and folders through the Windows shell. If a link cannot be opened, the user is told
 * and the link is copied to the clipboard. When the folder path is empty, missing or fails to
 * open, nothing happens.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

namespace QuanoBex
{
    public class OpenLinkHandler
    {
        public void OpenLink(string url)
        {
            // Link is handled by default browser setting.
            if (!LaunchBrowserToUrl(url))
            {
                // Copy is true so the text stays on the clipboard after the app exits; it retries
                // up to 10 times, 100 ms apart, if the clipboard is busy.
                Clipboard.SetDataObject(url, true, 10, 100);
                MessageBox.Show("Could not open the link (" + url + ") " +
                 "in the default browser, " +
                 "the link was copied to the clipboard.",
                 "Open Link",
                 MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Does nothing for a null or empty path, a directory that doesn't exist, or an Explorer
        /// launch that throws Win32Exception.
        /// </summary>
        public void OpenFolder(string path)
        {
            try
            {
                if (!string.IsNullOrEmpty(path))
                {
                    if (Directory.Exists(path))
                    {
                        // The using only releases this app's process handle; the Explorer window
                        // it opened stays open.
                        using (Process proc = Process.Start("explorer.exe", path ))
                        {
                        }
                    }
                }
            }
            catch (Win32Exception)
            { 
            }
        }

        static bool LaunchBrowserToUrl(string url)
        {
            try
            {
                // Starting the URL itself lets the shell pick the registered handler. Only
                // Win32Exception counts as failure, and any other exception reaches the caller.
                using (var p = Process.Start(url))
                {
                    return true; 
                }
            }
            catch (Win32Exception)
            {
                return false;
            }
        }
    }
}
