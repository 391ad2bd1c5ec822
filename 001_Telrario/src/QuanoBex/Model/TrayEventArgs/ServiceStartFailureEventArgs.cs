/*
 * Carries the failure text that TelrarioServiceWatcher raises through OnServiceStartFailure; the
 * text stays settable.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class ServiceStartFailureEventArgs : EventArgs
    {
        public string FailureMessage { get; set; }

        public ServiceStartFailureEventArgs(string failureMessage)
        {
            FailureMessage = failureMessage;
        }
    }
}
