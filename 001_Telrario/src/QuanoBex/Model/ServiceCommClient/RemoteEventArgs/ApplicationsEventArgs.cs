/*
 * Event data carrying a list of applications, stored as the same list reference the constructor
 * received and replaceable through the setter.
 */
using System;
using System.Collections.Generic;
using Telrario.RemoteServices.DataContracts;

namespace QuanoBex.Model.ServiceCommClient.RemoteEventArgs
{
    public class ApplicationsEventArgs : EventArgs
    {
        public List<TrayApplication> Applications { get; set; }

        public ApplicationsEventArgs(List<TrayApplication> applications)
        {
            Applications = applications;
        }
    }
}
