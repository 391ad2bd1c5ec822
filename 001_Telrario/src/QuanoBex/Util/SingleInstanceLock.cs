using System;
using System.IO;

namespace QuanoBex.Util
{
    /// <summary>
    /// Mono's named Mutex is seen only inside its own process, so under Mono a lock on a file
    /// named after the mutex keeps one tray per user; on .NET the mutex alone does that.
    /// </summary>
    internal static class SingleInstanceLock
    {
        /// <summary>
        /// Held open, and so locked, until the process ends.
        /// </summary>
        private static FileStream _lockFile;

        internal static bool Acquire(string name)
        {
            if (Type.GetType("Mono.Runtime") == null) return true;

            try
            {
                _lockFile = new FileStream(Path.Combine(Path.GetTempPath(), $"{name}; USER={Environment.UserName}.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                _lockFile.Lock(0, 0);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
