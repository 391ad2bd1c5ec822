/*
 * Base of the messages, holding a timestamp and a type tag; KnownType lists the five subclasses so
 * DataContractSerializer accepts them where ServiceMessage is declared.
 */
using System;
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts.Messages
{
    [DataContract]
    [KnownType(typeof(CoreError))]
    [KnownType(typeof(CoreMessage))]
    [KnownType(typeof(CloseTrayMessage))]
    [KnownType(typeof(NotificationMessage))]
    [KnownType(typeof(TeamServerUpdateMessage))]

    public class ServiceMessage
    {
        [DataMember(Order = 0)]
        public DateTime TimeStamp { get; set; }

        [DataMember(Order = 1)]
        public ServiceMessageType MessageType { get; set; }

        public ServiceMessage() {
            // DateTime.Now gives local time at construction.
            TimeStamp = DateTime.Now;
        }

    }
}
