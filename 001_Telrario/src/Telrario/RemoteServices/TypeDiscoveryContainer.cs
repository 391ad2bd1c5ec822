using Telrario.RemoteServices.Registries;
using Telrario.RemoteServices.Wrappers;
using System;
using System.Collections.Generic;

namespace Telrario.RemoteServices
{
    public static class TypeDiscoveryContainer
    {
        #region Auto-generated, do not edit

        /// <summary>
        /// Default class implementations for an interface or similar provided at
        /// runtime and only used for unit testing otherwise.
        /// </summary>
        public static IReadOnlyDictionary<Type, Type> DefaultServiceImplementations { get; } =
            new Dictionary<Type, Type>
            {
                { typeof(IIISDetector), typeof(IISDetector) },
                { typeof(IIISExpressDetector), typeof(IISExpressDetector) },
                { typeof(ITrayEnvironmentWrap), typeof(TrayEnvironmentWrap) },
                { typeof(ITrayFileWrap), typeof(TrayFileWrap) },
            };

        /// <summary>
        /// All source-generated class implementations
        /// </summary>
        public static IReadOnlyDictionary<Type, IReadOnlyCollection<Type>> ServiceImplementations { get; } =
            new Dictionary<Type, IReadOnlyCollection<Type>>
            {
                { typeof(IIISDetector), new HashSet<Type> { typeof(IISDetector) } },
                { typeof(IIISExpressDetector), new HashSet<Type> { typeof(IISExpressDetector) } },
                { typeof(Autofac.Core.IModule), new HashSet<Type> { typeof(RemoteServicesRegistry) } },
                { typeof(ITrayEnvironmentWrap), new HashSet<Type> { typeof(TrayEnvironmentWrap) } },
                { typeof(ITrayFileWrap), new HashSet<Type> { typeof(TrayFileWrap) } },
            };

        #endregion
    }
}
