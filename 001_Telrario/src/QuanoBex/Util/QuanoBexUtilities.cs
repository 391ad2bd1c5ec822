/*
 * Helpers for the UI. One checks whether the user or machine environment holds the .NET profiler
 * settings and Telrario variables the app expects. Another caches whether the process runs as
 * administrator. A third loads the shell's small stock shield icon once through Shell32 and puts
 * it on menu items. The static fields below hold these cached results for the whole process.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Forms;

namespace QuanoBex.Util
{
    internal static class QuanoBexUtilities
    {
        /// <summary>
        /// Cache for HasAdministratorRights; the role lookup runs on the first read and later reads
        /// reuse it.
        /// </summary>
        internal static bool _hasAdministratorRights = false;
        internal static bool _hasAdministratorRightsBeenSet = false;
        /// <summary>
        /// Loaded on the first successful SetUacShield call and reused for every later menu item.
        /// </summary>
        internal static Icon _uacShield = null;

        /// <summary>
        /// Returns true only if all four checks pass. For each variable the User value wins, and
        /// Machine is read only when User is null or empty.
        /// </summary>
        internal static bool AreTelrarioEnvVarsSet(string dataDirectory)
        {
            string value = Environment.GetEnvironmentVariable("COR_PROFILER", EnvironmentVariableTarget.User);

            if (string.IsNullOrEmpty(value))
            {
                value = Environment.GetEnvironmentVariable("COR_PROFILER", EnvironmentVariableTarget.Machine);
            }

            // Exact, case-sensitive comparison, so the same CLSID in lower case returns false.
            if (value != "{EFEB8EE0-6D39-4347-A5FE-4D0C88BC5BC1}")
                return false;

            string valueCorEnable = Environment.GetEnvironmentVariable("Cor_Enable_Profiling", EnvironmentVariableTarget.User);

            if (string.IsNullOrEmpty(valueCorEnable))
            {
                valueCorEnable = Environment.GetEnvironmentVariable("Cor_Enable_Profiling", EnvironmentVariableTarget.Machine);
            }

            // Must be the literal text "0x1"; a value of "1" returns false.
            if (valueCorEnable != "0x1")
                return false;

            string valueDataDirectory = Environment.GetEnvironmentVariable("TELRARIO_DATA_DIRECTORY", EnvironmentVariableTarget.User);

            if (string.IsNullOrEmpty(valueDataDirectory))
            {
                valueDataDirectory = Environment.GetEnvironmentVariable("TELRARIO_DATA_DIRECTORY", EnvironmentVariableTarget.Machine);
            }

            // Ordinal equality with the caller's path, so a difference of only a trailing
            // backslash fails.
            if (valueDataDirectory != dataDirectory)
                return false;

            string valueIisOnly = Environment.GetEnvironmentVariable("TELRARIO_IIS_ONLY", EnvironmentVariableTarget.User);

            if (string.IsNullOrEmpty(valueIisOnly))
            {
                valueIisOnly = Environment.GetEnvironmentVariable("TELRARIO_IIS_ONLY", EnvironmentVariableTarget.Machine);
            }

            // TELRARIO_IIS_ONLY only has to be present and non-empty; its content is not checked.
            if (string.IsNullOrEmpty(valueIisOnly))
                return false;

            return true;
        }

        internal static bool HasAdministratorRights
        {
            get
            {
                if (!_hasAdministratorRightsBeenSet)
                {
                    WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                    // The check uses the current process token, so under UAC a non-elevated
                    // administrator gets false.
                    _hasAdministratorRights = pricipal != null && pricipal.IsInRole(WindowsBuiltInRole.Administrator);
                    _hasAdministratorRightsBeenSet = true;
                }
                return _hasAdministratorRights;
            }
        }

        //https://msdn.microsoft.com/en-us/library/bb762153(VS.85).aspx
        internal static void SetUacShield(ToolStripMenuItem menuItem)
        {
            // Leaves the menu item unchanged when the process lacks administrator rights.
            if (!HasAdministratorRights)
            {
                return;
            }

            if (_uacShield == null)
            {
                NativeMethods.SHSTOCKICONINFO shield = new NativeMethods.SHSTOCKICONINFO();
                // The API requires cbSize to hold the marshaled struct size before the call.
                shield.cbSize = (uint)Marshal.SizeOf(shield);
                // A non-zero HRESULT is a failure. The item and the cache stay untouched, so the
                // next call tries again.
                if (NativeMethods.SHGetStockIconInfo(NativeMethods.SHSTOCKICONID.SIID_SHIELD, NativeMethods.SHGSI.SHGSI_ICON | NativeMethods.SHGSI.SHGSI_SMALLICON, ref shield) != 0)
                    return;
               
                _uacShield = Icon.FromHandle(shield.hIcon);
            }

            menuItem.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
            menuItem.Image = _uacShield.ToBitmap();
        }

        internal static class NativeMethods
        {
            /// <summary>
            /// Unicode layout matches the wide-character struct that the API fills.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
            public struct SHSTOCKICONINFO
            {
                public uint cbSize;
                public IntPtr hIcon;
                public int iSysIconIndex;
                public int iIcon;
                /// <summary>
                /// Fixed 260-character inline buffer matching the native path field.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
                public string szPath;
            }

            [Flags]
            public enum SHGSI : uint
            {
                SHGSI_ICON = 0x000000100,
                SHGSI_SMALLICON = 0x000000001
            }

            public enum SHSTOCKICONID : uint
            {
                SIID_SHIELD = 77
            }

            [DllImport("Shell32.dll")]
            public static extern int SHGetStockIconInfo(SHSTOCKICONID siid, SHGSI uFlags, ref SHSTOCKICONINFO psii);
        }
    }
}
