/*
 * Event data wrapping one NotificationMessage, which the constructor stores as given and the
 * setter can later replace.
 */
using System;
using Telrario.RemoteServices.DataContracts.Messages;

namespace QuanoBex.Model.ServiceCommClient.RemoteEventArgs
{
    public class NotificationMessageEventArgs : EventArgs
    {
        public NotificationMessage NotificationMessage { get; set; }

        public NotificationMessageEventArgs(NotificationMessage notificationMessage)
        {
            NotificationMessage = notificationMessage;
        }
    }
}
