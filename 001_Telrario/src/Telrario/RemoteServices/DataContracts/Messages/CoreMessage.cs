/*
 * A plain text message tagged CoreMessage; the parameterless constructor leaves Message null,
 * while the other sets it.
 */
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts.Messages
{
    [DataContract]
    public class CoreMessage : ServiceMessage
    {
        [DataMember(Order = 2)]
        public string Message { get; set; }

        public CoreMessage() 
        {
            MessageType = ServiceMessageType.CoreMessage;
        }

        public CoreMessage(string message)
        {
            MessageType = ServiceMessageType.CoreMessage;
            Message = message;
        }
    }
}
