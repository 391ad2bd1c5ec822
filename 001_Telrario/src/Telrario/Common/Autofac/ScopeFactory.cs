using Autofac;

namespace Telrario.Common.Autofac
{
    public class ScopeFactory : IScopeFactory
    {
        private readonly IContainer _container;

        public ScopeFactory(IContainer container) => _container = container;

        /// <summary>
        /// The key argument is ignored. Each call opens a new child lifetime scope of the
        /// container.
        /// </summary>
        public IScope Create(object key = null) => new Scope(_container.BeginLifetimeScope());

        /// <summary>
        /// Scope holds the lifetime scope and disposes it, with the instances it owns, when the
        /// scope is disposed.
        /// </summary>
        class Scope : IScope
        {
            private readonly ILifetimeScope _lifetime;

            public Scope(ILifetimeScope lifetime) => _lifetime = lifetime;

            public T Resolve<T>() => _lifetime.Resolve<T>();

            public void Dispose() => _lifetime.Dispose();
        }
    }
}
