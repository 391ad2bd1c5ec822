/*
 * An error message holding an error category and text, tagged Error; IsHttpError groups three of
 * the categories as HTTP failures.
 */
using System.Runtime.Serialization;

namespace Telrario.RemoteServices.DataContracts.Messages
{
    [DataContract]
    public class CoreError : ServiceMessage
    {
        #region DataMembers

        /// <summary>
        /// Orders 2 and 3 follow the base class's TimeStamp (0) and MessageType (1) in the
        /// serialized form.
        /// </summary>
        [DataMember(Order = 2)]
        public CoreErrorType ErrorType { get; set; }

        [DataMember(Order = 3)]
        public string Message { get; set; }
        #endregion
        public CoreError() 
        {
            MessageType = ServiceMessageType.Error;
            ErrorType = CoreErrorType.None;
        }

        public CoreError(string message, CoreErrorType errorType)
        {
            MessageType = ServiceMessageType.Error;
            ErrorType = errorType;
            Message = message;
        }

        /// <summary>
        /// True only for HTTP_Unauthorized, HTTP_Other and HTTP_Heartbeat; every other ErrorType,
        /// None included, gives false.
        /// </summary>
        public bool IsHttpError()
        {
            switch (ErrorType)
            {
                case CoreErrorType.HTTP_Unauthorized:
                case CoreErrorType.HTTP_Other:
                case CoreErrorType.HTTP_Heartbeat:
                    return true;
            }
            return false;
        }

      
    }
}
