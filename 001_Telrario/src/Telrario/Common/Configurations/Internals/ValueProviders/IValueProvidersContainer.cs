using System.Collections.Generic;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    /// <summary>
    /// The registered value providers.
    /// </summary>
    public interface IValueProvidersContainer
    {
        /// <summary>
        /// The providers by ascending <see cref="IValueProvider.Order"/>: the first one holding a value wins.
        /// </summary>
        IEnumerable<IValueProvider> GetOrderedProviders();
    }
}
