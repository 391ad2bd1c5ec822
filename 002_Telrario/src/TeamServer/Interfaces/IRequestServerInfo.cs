using System;

namespace Telrario.TeamServer.Interfaces
{
    /// <summary>
    /// The server a request is sent for.
    /// </summary>
    public interface IRequestServerInfo
    {
        string ServerName { get; }

        string ServerPath { get; }

        /// <summary>
        /// When the team server last accepted this server's registration or activity report.
        /// </summary>
        DateTime ServerActivityLastUpdate { get; set; }
    }
}
