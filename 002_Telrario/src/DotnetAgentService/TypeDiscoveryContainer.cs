/*
 * Holds two static read-only lookup tables keyed by Type, one mapping to a single Type and one
 * mapping to a collection of Types. Both are created once when the class is first used and are
 * initialized empty here, so any lookup against them finds no entry.
 */
using System;
using System.Collections.Generic;
using Telrario.AgentServices.Accessors;
using Telrario.AgentServices.ApplicationEvents;
using Telrario.AgentServices.ApplicationRestart;
using Telrario.AgentServices.ApplicationUpdate;
using Telrario.AgentServices.AutoPatch;
using Telrario.AgentServices.Bookmarks;
using Telrario.AgentServices.Bootstrapper;
using Telrario.AgentServices.ConfigurationUpdate;
using Telrario.AgentServices.EventStreaming;
using Telrario.AgentServices.ExposomeServices;
using Telrario.AgentServices.Files;
using Telrario.AgentServices.HealthCheck;
using Telrario.AgentServices.License;
using Telrario.AgentServices.Likelihood;
using Telrario.AgentServices.Logs;
using Telrario.AgentServices.Patching;
using Telrario.AgentServices.Ping;
using Telrario.AgentServices.Profiling.Samples;
using Telrario.AgentServices.Protect;
using Telrario.AgentServices.Statistics;
using Telrario.AgentServices.UserServices;
using Telrario.Common.Events;
using Telrario.Common.Patching;
using Telrario.RemoteServices;

namespace DotnetAgentService
{
    public static class TypeDiscoveryContainer
    {
        /// <summary>
        /// Exposed as IReadOnlyDictionary, so callers cannot add entries through this property.
        /// </summary>
        public static IReadOnlyDictionary<Type, Type> DefaultServiceImplementations { get; } =
            new Dictionary<Type, Type>
            {
            };

        /// <summary>
        /// Each key maps to a read-only collection, allowing several Types per key.
        /// </summary>
        public static IReadOnlyDictionary<Type, IReadOnlyCollection<Type>> ServiceImplementations { get; } =
            new Dictionary<Type, IReadOnlyCollection<Type>>
            {
            };
    }
}
