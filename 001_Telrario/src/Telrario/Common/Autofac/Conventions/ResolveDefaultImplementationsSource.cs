using Autofac;
using Autofac.Builder;
using Autofac.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telrario.Common.Autofac.Conventions
{
    /// <summary>
    /// Conventions to resolve default implementations for interfaces or similar
    /// </summary>
    public class ResolveDefaultImplementationsSource : IRegistrationSource
    {
        /// <summary>
        /// Built once in the constructor and never changed afterwards, so each lookup reads a fixed
        /// map.
        /// </summary>
        private readonly IReadOnlyDictionary<Type, Type> _defaultImplementations;

        public ResolveDefaultImplementationsSource(IEnumerable<KeyValuePair<Type, Type>> enumerable)
        {
            // ToDictionary throws on a duplicate key, so the same service type can map to only one
            // default implementation.
            _defaultImplementations = enumerable.ToDictionary(x => x.Key, x => x.Value);
        }

        /// <inheritdoc />
        public bool IsAdapterForIndividualComponents { get; } = false;

        /// <inheritdoc />
        public IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<IComponentRegistration>> registrationAccessor)
        {
            // An accessor is required to look up existing registrations
            if (registrationAccessor == null)
            {
                throw new ArgumentNullException(nameof(registrationAccessor));
            }

            // If the service is already registered, nothing is provided here
            if (registrationAccessor(service).Any())
            {
                // Returning nothing when a registration already exists lets explicit registrations
                // always win over these defaults.
                return Enumerable.Empty<IComponentRegistration>();
            }

            // We only work with standard services. Strings are not typically resolvable so skipping them
            if (service is TypedService typedService && typedService.ServiceType != typeof(string))
            {
                // A service type with no entry in the map falls through and gets no registration
                // from this source.
                if (_defaultImplementations.TryGetValue(typedService.ServiceType, out Type implementation))
                {
                    // The registration is created per request and exposed only as the requested
                    // service, not as the implementation's other interfaces.
                    var registration = RegistrationBuilder.ForType(implementation)
                        .As(new[] { service }).CreateRegistration();

                    return new[] { registration };
                }
            }

            // Not resolvable, but we've passed standard resolution, skip it
            return Enumerable.Empty<IComponentRegistration>();
        }
    }
}
