/*
 * Passes a CoreError to event handlers; the reference cannot be replaced after construction.
 */
using System;

using Telrario.RemoteServices.DataContracts.Messages;

namespace QuanoBex.Model.TrayEventArgs
{
    public class CoreErrorChangedEventArgs : EventArgs
    {
        public CoreError Error { get; private set; }

        public CoreErrorChangedEventArgs(CoreError error)
        {
            Error = error;
        }
    }
}
