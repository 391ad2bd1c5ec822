/*
 * Carries a SensorStatus value to event handlers; it is read-only after construction.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class ServiceSensorStatusChangedEventArgs : EventArgs
    {
        public SensorStatus Status { get; private set; }

        public ServiceSensorStatusChangedEventArgs(SensorStatus status)
        {
            Status = status;
        }
    }
}
