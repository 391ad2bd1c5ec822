/*
 * Holds the outcome of a connection test as values that can only be set through its two
 * constructors.
 */
using System;

using Telrario.RemoteServices.DataContracts;

namespace QuanoBex.Model
{
    /// <summary>
    /// Store result of testing connection with TeamServer. 
    /// </summary>
    public class ConnectionStatus
    {
        public TeamServerStatus TeamServerStatus { get; private set; }
        public string ErrorMessage { get; private set; }
        public DateTime TimeStamp { get; private set; }
        public int StatusCode { get; private set; }

        /// <summary>
        /// Success form: StatusCode is fixed at 200, ErrorMessage stays null and TimeStamp keeps
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public ConnectionStatus(TeamServerStatus status)
        {
            TeamServerStatus = status;
            StatusCode = 200;
        }

        /// <summary>
        /// Stores every field exactly as given, with no checks.
        /// </summary>
        public ConnectionStatus(TeamServerStatus status, string message, DateTime timeStamp, int statusCode)
        {
            TeamServerStatus = status;
            ErrorMessage = message;
            TimeStamp = timeStamp;
            StatusCode = statusCode;
        }
    }
}
