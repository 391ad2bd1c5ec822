using Autofac;
using MediatR;

namespace Telrario.TeamServer.Registries
{
    /// <summary>
    /// MediatR's mediator, with the ServiceFactory through which it resolves handlers from the
    /// container. No request handlers are in the build: the commands in Services/Commands are a
    /// second team server client that nothing starts.
    /// </summary>
    public class MediatorRegistry : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<Mediator>().As<IMediator>().InstancePerLifetimeScope();
            builder.Register<ServiceFactory>(context =>
            {
                var componentContext = context.Resolve<IComponentContext>();
                return type => componentContext.Resolve(type);
            });
        }
    }
}
