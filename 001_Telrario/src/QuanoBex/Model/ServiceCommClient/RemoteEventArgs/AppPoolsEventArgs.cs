/*
 * Event data carrying a list of application pools, stored as the same reference that was passed
 * in.
 */
using System;
using System.Collections.Generic;
using Telrario.RemoteServices.DataContracts;

namespace QuanoBex.Model.ServiceCommClient.RemoteEventArgs
{
    public class AppPoolsEventArgs : EventArgs
    {
        public List<TrayAppPool> AppPools { get; set; }

        public AppPoolsEventArgs(List<TrayAppPool> appPools)
        {
            AppPools = appPools;
        }
    }
}
