/*
 * Event data wrapping one CoreMessage, which the constructor stores as given and the setter can
 * replace.
 */
using System;
using Telrario.RemoteServices.DataContracts.Messages;

namespace QuanoBex.Model.ServiceCommClient.RemoteEventArgs
{
    public class CoreMessageEventArgs : EventArgs
    {
        public CoreMessage CoreMessage { get; set; }

        public CoreMessageEventArgs(CoreMessage coreMessage)
        {
            CoreMessage = coreMessage;
        }
    }
}
