/*
 * Keeps one team server client that a factory builds, and replaces it when the factory raises its
 * update event or when Invalidate is called. Get returns the current client without building one,
 * because the constructor has already built it.
 */
using System;
using Telrario.Common.Logs;
using Telrario.TeamServer.Clients.TeamServer;
using NLog;

namespace Telrario.TeamServer.Services
{
    public class TeamServerClientCache : ITeamServerClientCache
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("TeamServerClientCache");
        private readonly ITeamServerClientFactory _factory;

        private ITeamServerClient _cachedClient;

        public TeamServerClientCache(ITeamServerClientFactory factory)
        {
            _factory = factory;
            _cachedClient = _factory.Create();
            _factory.TeamServerClientUpdated += FactoryOnTeamServerUpdated;
        }

        public ITeamServerClient Get()
        {
            return _cachedClient;
        }

        private void FactoryOnTeamServerUpdated(object sender, EventArgs e)
        {
            Invalidate();
        }

        public void Invalidate()
        {
            Logger.Debug("Received a signal to break the client cache, the client will be re-built.");
            var oldClient = _cachedClient;
            _cachedClient = _factory.Create();
            // The new client is stored before the old one is disposed, so from this point Get
            // returns the replacement.
            oldClient.Dispose();
        }

        public void Dispose()
        {
            // The handler is removed before the factory is disposed, so a later update event
            // cannot rebuild the client.
            _factory.TeamServerClientUpdated -= FactoryOnTeamServerUpdated;
            _factory.Dispose();
        }
    }
}
