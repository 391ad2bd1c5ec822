/*
 * Carries no data of its own; only its CloseTray type tag and the inherited timestamp are sent.
 */
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts.Messages
{
    [DataContract]
    public class CloseTrayMessage : ServiceMessage
    {

        public CloseTrayMessage() 
        {
            MessageType = ServiceMessageType.CloseTray;
        }

    }
}
