using System;
using Autofac;
using Telrario.Common.Autofac;

namespace Telrario.Common.Autofac
{
    public static class AutofacCompatibilityExtensions
    {
        public static ContainerBuilder AddRegistry<T>(
            this ContainerBuilder builder
        ) where T : Module, new()
        {
            // The module's full type name serves as a marker in builder.Properties, so each module
            // type can be added at most once per builder. A second call throws before registering
            // anything.
            if (builder.Properties.ContainsKey(typeof(T).FullName))
            {
                throw new ArgumentException(
                    string.Format(
                        "Registry '{0}' has already been registered.",
                        typeof(T)
                    )
                );
            }

            builder.RegisterModule<T>();

            builder.Properties.Add(typeof(T).FullName, true);

            return builder;
        }

        /// <summary>
        /// Makes an IContainer available that basically behaves exactly like how it's done in Autofac 3.
         /// 
        /// From the docs:
        /// https://autofaccn.readthedocs.io/en/latest/upgrade/version4.html#network-context
        /// In some cases you may need instance-level access back to the container in order to get an object out. To do that, you can register the BuildCallback to store a reference to the container and resolve the instance after the container is constructed:
        /// </summary>
        public static ContainerBuilder WithTelrarioConventions(this ContainerBuilder builder)
        {
            // The variable is captured by both lambdas. It stays null until Build runs the
            // callback.
            IContainer container = null;

            // Any concrete type that is not registered can be resolved automatically. Types only
            // need explicit registration to control lifetime or mapping.
            builder
                .RegisterSource(new global::Autofac.Features.ResolveAnything.AnyConcreteTypeNotAlreadyRegisteredSource());

            // The built container is stored here, so resolving IContainer returns that same
            // container. Resolving it from inside a build callback registered earlier could still
            // give null.
            builder.RegisterBuildCallback(c => container = c);

            builder
                .Register(_ => container)
                .AsSelf()
                .SingleInstance();

            return builder;
        }
    }
}
