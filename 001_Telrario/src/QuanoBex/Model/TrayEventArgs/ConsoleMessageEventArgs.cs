/*
 * Carries a console message with its time and an optional array of string values.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; private set; }

        public DateTime TimeStamp { get; private set; }

        public string[] Values { get; private set; }

        /// <summary>
        /// Stamps the current local time and leaves Values null.
        /// </summary>
        public ConsoleMessageEventArgs(string msg)
        {
            Message = msg;
            TimeStamp = DateTime.Now;
        }

        /// <summary>
        /// Uses the caller's timestamp instead of the current time.
        /// </summary>
        public ConsoleMessageEventArgs(DateTime timestamp, string msg, string[] values)
        {
            TimeStamp =  timestamp;
            Message = msg;
            Values = values;
        }
    }
}
