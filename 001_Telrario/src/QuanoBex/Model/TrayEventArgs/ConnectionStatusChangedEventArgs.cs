/*
 * Wraps a ConnectionStatus result for event handlers; the reference is fixed at construction.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class ConnectionStatusChangedEventArgs : EventArgs
    {
        public ConnectionStatus ConnectionStatus { get; private set; }

        public ConnectionStatusChangedEventArgs(ConnectionStatus status)
        {
            ConnectionStatus = status;
        }
    }
}
