/*
 * Carries a TelrarioApplicationStatus value to event handlers; it cannot be changed after
 * construction.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class AppStatusChangedEventArgs : EventArgs
    {
        public TelrarioApplicationStatus AppStatus { get; private set; }

        public AppStatusChangedEventArgs(TelrarioApplicationStatus status)
        {
            AppStatus = status;
        }
    }
}
