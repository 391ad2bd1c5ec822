using Autofac;
using Telrario.Common.Autofac.Conventions;

namespace Telrario.RemoteServices.Registries
{
    public class RemoteServicesRegistry : Module
    {
        /// <summary>
        /// Initializes classes with the given <paramref name="builder"/>
        /// </summary>
        protected override void Load(ContainerBuilder builder)
        {
            // Registers the default implementations only as fallbacks, so any explicit
            // registration of the same interface takes precedence.
            builder.RegisterFallbackDefaultImplementations(TypeDiscoveryContainer.DefaultServiceImplementations);
        }
    }
}
