using System;

namespace Telrario.Common.Autofac
{
    /// <summary>
    /// Creates a child lifetime scope of the container.
    /// </summary>
    public interface IScopeFactory
    {
        IScope Create(object key = null);
    }

    public interface IScope : IDisposable
    {
        T Resolve<T>();
    }
}
