/*
 * Reports a team server status tagged TeamServerUpdate, optionally with an error text and an
 * integer status code; the three constructors differ only in how many of these they set.
 */
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts.Messages
{
    [DataContract]
    public class TeamServerUpdateMessage : ServiceMessage
    {
        [DataMember(Order = 2)]
        public TeamServerStatus TeamServerStatus { get; set; }

        [DataMember(Order = 3)]
        public int StatusCode { get; set; }

        [DataMember(Order = 4)]
        public string TeamServerErrorMessage { get; set; }

        public TeamServerUpdateMessage() 
        {
            MessageType = ServiceMessageType.TeamServerUpdate;
        }

        /// <summary>
        /// With this constructor StatusCode stays 0 and TeamServerErrorMessage stays null.
        /// </summary>
        public TeamServerUpdateMessage(TeamServerStatus teamServerStatus)
        {
            MessageType = ServiceMessageType.TeamServerUpdate;
            TeamServerStatus = teamServerStatus;
        }

        /// <summary>
        /// The argument order puts the error message before the status code.
        /// </summary>
        public TeamServerUpdateMessage(TeamServerStatus teamServerStatus, string errorMessage, int statusCode)
        {
            MessageType = ServiceMessageType.TeamServerUpdate;
            TeamServerStatus = teamServerStatus;
            TeamServerErrorMessage = errorMessage;
            StatusCode = statusCode;
        }

    }
}
