/*
 * Carries a service status; the constructor sets only that, leaving StartFailure false and
 * StartFailureMessage null until a caller sets them.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class ServiceStatusChangedEventArgs : EventArgs
    {
        public ServiceStatus ServiceStatus { get; set; }
        public bool StartFailure { get; set; }
        public string StartFailureMessage { get; set; }

        public ServiceStatusChangedEventArgs(ServiceStatus status)
        {
            this.ServiceStatus = status;
        }
    }
}
