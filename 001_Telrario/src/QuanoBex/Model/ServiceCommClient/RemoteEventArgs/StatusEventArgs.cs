/*
 * Event data for connection state, with an optional error message that stays null when the
 * one-argument constructor is used.
 */
using System;

namespace QuanoBex.Model.ServiceCommClient.RemoteEventArgs
{
    public class StatusEventArgs : EventArgs
    {
        public bool Connected { get; set; }

        public string ErrorMessage { get; set; }

        public StatusEventArgs(bool connected)
        {
            Connected = connected;
        }
        public StatusEventArgs(bool connected, string errorMessage)
        {
            Connected = connected;
            ErrorMessage = errorMessage;
        }
    }
}
