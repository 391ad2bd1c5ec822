using System;
using System.Diagnostics.CodeAnalysis;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace Telrario.WindowsService
{
    /// <summary>
    /// Holds a named system mutex and releases it on Dispose; it must be disposed on the thread
    /// that acquired it.
    /// </summary>
    public class SingleInstanceMutex : IDisposable
    {
        private readonly Mutex _mutex;

        public SingleInstanceMutex(Mutex mutex)
        {
            _mutex = mutex;
        }

        /// <summary>
        /// Makes an effort to acquire a global security mutex guaranteeing only one running instance of this app.
        /// </summary>
        /// <param name="singleInstanceMutex"></param>
        /// <returns>true if the mutex is acquired</returns>
        public static bool TryAcquire([NotNullWhen(true)] out IDisposable? singleInstanceMutex)
        {
            // Grants Everyone full control so processes running under other accounts can open the
            // same global mutex instead of failing with access denied.
            var mutexAccessControl = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow
            );
            var mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(mutexAccessControl);
            // The name takes the form Global\{guid}, so the mutex is shared across all sessions on
            // the machine.
            var mutex = new Mutex(false, $@"Global\{{{GetIdentity()}}}", out _, mutexSecurity);
            try
            {
                // A zero timeout makes this a non-blocking try: it returns false at once if
                // another instance holds the mutex.
                if (mutex.WaitOne(0, false))
                {
                    singleInstanceMutex = new SingleInstanceMutex(mutex);
                    return true;
                }
            }
            catch (AbandonedMutexException)
            {
                // Abandon exception indicates a previously running instance lost access to the mutex.
                // The mutex is now owned by this instance.
                singleInstanceMutex = new SingleInstanceMutex(mutex);
                return true;
            }

// ReSharper disable once CatchAllClause
            catch (Exception) // UnauthorizedAccessException | WaitHandleCannotBeOpenedException
            {
            }


            // Being denied access or failing to open the mutex counts the same as not acquiring
            // it; the handle opened here is not kept.
            mutex.Dispose();
            singleInstanceMutex = null;
            return false;
        }

        private static string GetIdentity() =>
            // For the installer this GUID will need to stay the same.
            // Do not change or else the single instance check [may] fail.
            "3139ad56-34ee-4965-bb51-4d8bc743fb78";

        /// <summary>
        /// ReleaseMutex throws if the calling thread does not own the mutex, so it must be called
        /// before Dispose.
        /// </summary>
        public void Dispose()
        {
            _mutex.ReleaseMutex();
            _mutex.Dispose();
        }
    }
}
