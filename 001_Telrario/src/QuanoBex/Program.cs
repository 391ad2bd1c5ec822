/*
 * Starts the application context only when this process is the first instance of the assembly in
 * its Windows session and SingleInstanceLock also grants the lock.
 */
using QuanoBex.Util;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace QuanoBex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The session ID is part of the name, so a copy in session 2 ends in "SID=2" and does
            // not collide with one in session 1.
            string mutexName = string.Format("APP={0}; SID={1}", Assembly.GetExecutingAssembly().GetName().Name, Process.GetCurrentProcess().SessionId);

            using (Mutex mutex = new Mutex(true, mutexName, out bool isNewInstance))
            {
                // A second launch in the same session sees isNewInstance false and exits without
                // showing any UI.
                if (isNewInstance && SingleInstanceLock.Acquire(mutexName))
                {

                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new QuanoBexAppContext());
                }
            }
        }
    }
}
