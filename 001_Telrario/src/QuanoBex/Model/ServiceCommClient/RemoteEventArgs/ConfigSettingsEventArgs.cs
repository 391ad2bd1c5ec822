/*
 * Event data that copies the login URL and data directory out of an AgentConfigSettings into
 * read-only properties; a null settings argument throws.
 */
using System;
using Telrario.RemoteServices.DataContracts;

namespace QuanoBex.Model.ServiceCommClient.RemoteEventArgs
{
    public class ConfigSettingsEventArgs : EventArgs
    {
        public string TeamServerLoginUrl { get; }
        public string TelrarioDataDirectory { get; }

        public ConfigSettingsEventArgs(AgentConfigSettings settings)
        {
            TeamServerLoginUrl = settings.TeamServerLoginUrl;
            TelrarioDataDirectory = settings.TelrarioDataDirectory;
        }
    }
}
