/*
 * Sorts the providers once, at construction, by ascending Order and returns that fixed list on
 * every call.
 */
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    /// <inheritdoc />
    public class ValueProvidersContainer : IValueProvidersContainer
    {
        private readonly IList<IValueProvider> _orderedProviders;

        public ValueProvidersContainer(IEnumerable<IValueProvider> providers)
        {
            // OrderBy is a stable sort, so providers with equal Order keep their registration
            // order.
            _orderedProviders = providers.OrderBy(provider => provider.Order).ToList();
        }

        public IEnumerable<IValueProvider> GetOrderedProviders() => _orderedProviders;
    }
}
