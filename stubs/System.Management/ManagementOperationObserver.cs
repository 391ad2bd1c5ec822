// Stand-in for WMI's System.Management (Mono has none): see System.Management.csproj.
namespace System.Management
{
    /// <summary>
    /// The real enum defines many more WMI status codes, while this stub defines only these seven.
    /// </summary>
    public enum ManagementStatus
    {
        NoError = 0,
        Failed = unchecked((int)0x80041001),
        OutOfMemory = unchecked((int)0x80041006),
        InvalidClass = unchecked((int)0x80041010),
        CallCanceled = unchecked((int)0x80041032),
        OperationCanceled = unchecked((int)0x80041033),
        Timedout = unchecked((int)0x80043001),
    }

    public delegate void ObjectReadyEventHandler(object sender, ObjectReadyEventArgs e);

    public delegate void CompletedEventHandler(object sender, CompletedEventArgs e);

    public class ObjectReadyEventArgs : EventArgs
    {
        internal ObjectReadyEventArgs(ManagementBaseObject newObject)
        {
            NewObject = newObject;
        }

        public ManagementBaseObject NewObject { get; }
    }

    public class CompletedEventArgs : EventArgs
    {
        internal CompletedEventArgs(ManagementStatus status)
        {
            Status = status;
        }

        public ManagementStatus Status { get; }
    }

    /// <summary>
    /// Receives the rows of an asynchronous ManagementObjectSearcher.Get, then its completion.
    /// </summary>
    public class ManagementOperationObserver
    {
        public event ObjectReadyEventHandler ObjectReady;
        public event CompletedEventHandler Completed;

        internal bool IsCancelled { get; private set; }

        /// <summary>
        /// The real Cancel cancels the WMI operation, but here it only sets a flag that the
        /// searcher checks before each row.
        /// </summary>
        public void Cancel()
        {
            IsCancelled = true;
        }

        internal void OnObjectReady(ManagementBaseObject row)
        {
            ObjectReady?.Invoke(this, new ObjectReadyEventArgs(row));
        }

        internal void OnCompleted(ManagementStatus status)
        {
            Completed?.Invoke(this, new CompletedEventArgs(status));
        }
    }
}
