/*
 * Holds the details of one IIS Express application; only LastActivity raises PropertyChanged, and
 * the disposal pattern does no more than record that it ran.
 */
using System;
using System.ComponentModel;

namespace Telrario.RemoteServices
{
    public class IisExpressApplication : INotifyPropertyChanged, IDisposable
    {
        private DateTime _lastActivity;
        private bool _disposed;

        #region Properties

        /// <summary>
        /// This and the following properties are plain auto-properties whose changes raise no
        /// notification.
        /// </summary>
        public int Id { get; set; }

        public string Name { get; set; }

        public string ApplicationPath { get; set; }

        public string PhysicalPath { get; set; }
        
        public string VirtualPath { get; set; }

        public string SiteName { get; set; }

        public string Port { get; set; }

        public string Protocol { get; set; }

        public string Host { get; set; }

        public DateTime LastActivity
        {
            get { return _lastActivity; }
            set
            {
                _lastActivity = value;
                NotifyPropertyChanged("LastActivity");
            }
        }
        #endregion Properties

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion

        #region Dispose Control

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Virtual so a derived class can add its own cleanup; this class holds no resources of its
        /// own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return early; the flag is set only on the disposing path, so
            // Dispose(false) leaves it unset and does nothing.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                _disposed = true;
            }
        }

        #endregion
    }
}
