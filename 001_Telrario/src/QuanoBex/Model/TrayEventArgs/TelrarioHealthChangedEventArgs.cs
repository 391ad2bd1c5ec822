/*
 * Carries a TelrarioHealth value to event handlers; the property stays publicly settable.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class TelrarioHealthChangedEventArgs : EventArgs
    {
        public TelrarioHealth Health { get; set; }

        public TelrarioHealthChangedEventArgs(TelrarioHealth health)
        {
            Health = health;
        }
    }
}
