using System.Collections.Generic;
using System.Net;

namespace Telrario.TeamServer
{
    /// <summary>
    /// Keeps track of the registered clients so that an error seen by one of them can pause all the
    /// others.
    /// </summary>
    public class PausableTeamServerClientNotifier : IPausableTeamServerClientNotifier
    {
        /// <summary>
        /// Clients are never removed, so the list only grows, and adding the same client twice
        /// leads to it being paused twice. The list also serves as the lock object.
        /// </summary>
        private readonly List<IPausableTeamServerClient> _pausableClients = new List<IPausableTeamServerClient>();

        public void AddClient(IPausableTeamServerClient pausableClient)
        {
            lock (_pausableClients)
            {
                _pausableClients.Add(pausableClient);
            }
        }

        /// <summary>
        /// Pause communication for all other clients such that nothing new is sent until TeamServer can be reached
        /// </summary>
        public void PauseClients(IPausableTeamServerClient source, HttpStatusCode responseCode, string errorMessage)
        {
            // Holding the lock means registration cannot change the list during the loop.
            // PauseCommunication runs under that lock, so it must not call AddClient on another
            // thread.
            lock (_pausableClients)
            {
                foreach (IPausableTeamServerClient client in _pausableClients)
                {
                    // Don't need to pause the client that hit the error as it's in the middle of trying to reset the connection.
                    if (source != client)
                    {
                        client.PauseCommunication(responseCode, errorMessage);
                    }
                }
            }
        }
    }
}
