/*
 * A notification with text, a NotificationType and an integer Timeout, tagged CoreNotification.
 */
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts.Messages
{
    [DataContract]
    public class NotificationMessage : ServiceMessage
    {
        [DataMember(Order = 2)]
        public string Message { get; set; }

        [DataMember(Order = 3)]
        public NotificationType NotificationType { get; set; }

        [DataMember(Order = 4)]
        public int Timeout { get; set; }

        /// <summary>
        /// This constructor leaves Message null, NotificationType at its enum default and Timeout
        /// at 0.
        /// </summary>
        public NotificationMessage() 
        {
            MessageType = ServiceMessageType.CoreNotification;
        }

        public NotificationMessage(string message, int timeout, NotificationType type)
        {
            MessageType = ServiceMessageType.CoreNotification;
            NotificationType = type;
            Message = message;
            Timeout = timeout;
        }

    }
}
