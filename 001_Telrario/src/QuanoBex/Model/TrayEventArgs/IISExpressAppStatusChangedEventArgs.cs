/*
 * Reports an application status together with a flag for whether the environment variables are
 * set.
 */
using System;

namespace QuanoBex.Model.TrayEventArgs
{
    public class IISExpressAppStatusChangedEventArgs : EventArgs
    {
        public TelrarioApplicationStatus AppStatus { get; private set; }
        /// <summary>
        /// Unlike AppStatus, this flag stays publicly settable after construction.
        /// </summary>
        public bool TelrarioEnvVarsSet { get; set; }

        public IISExpressAppStatusChangedEventArgs(TelrarioApplicationStatus status, bool telrarioEnvVarsSet)
        {
            AppStatus = status;
            TelrarioEnvVarsSet = telrarioEnvVarsSet;
        }
    }
}
