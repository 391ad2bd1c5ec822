using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages.Protect.Syslog;
using Telrario.Common.Configurations.Enums;
using Telrario.Common.Configurations.Internals;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueOverriders;
using Telrario.Common.Configurations.Internals.ValueProviders;
using NLog;
using Telrario.Common.TeamServerMessages.AppCreate;

namespace Telrario.Common.Configurations
{
    /// <inheritdoc />
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// Resolves keys by asking providers in order, caches one result per key, and recomputes
        /// cached results when any provider source reports a change.
        /// </summary>
        private static readonly ILogger Logger = NLogManager.CreateLogger("Configuration");

        private readonly ITranslationBuilder _translationBuilder;
        private readonly IValueProvidersContainer _providersContainer;
        private readonly IValueOverridersContainer _valueOverridersContainer;
        private readonly IValueConvertersContainer _valueConvertersContainer;
        private readonly KeyGenerator _generator;
        private readonly ConcurrentDictionary<string, ConfigurationResult> _resultCache;

        /// <summary>
        /// .ctor
        /// </summary>
        public Configuration(
            ITranslationBuilder translationBuilder,
            IValueProvidersContainer providersContainer,
            IValueOverridersContainer valueOverridersContainer,
            IValueConvertersContainer valueConvertersContainer,
            KeyGenerator generator)
        {
            _translationBuilder = translationBuilder;
            _providersContainer = providersContainer;
            _valueOverridersContainer = valueOverridersContainer;
            _valueConvertersContainer = valueConvertersContainer;
            _generator = generator;
            _resultCache = new ConcurrentDictionary<string, ConfigurationResult>();

            // A feature that allows providers to subscribe to the
            // OnSourceChanged so they can react to changes appropriately.
            foreach (var provider in providersContainer.GetOrderedProviders())
            {
                var source = provider.Source;
                if (source != null)
                {
                    // A source shared by several providers is initialized only once; the flag is
                    // set by this code, not by the source.
                    if (!source.IsInitialized)
                    {
                        source.Initialize();
                        source.IsInitialized = true;
                    }

                    // Every subscribed source change triggers a full re-resolution of all cached
                    // keys.
                    source.SourceChanged += ValueSourceOnSourceChanged;
                }
            }

            // Pull all the keys from the constants to at least instantiate
            // all of them at init.
            foreach (var key in GetKeys())
            {
                // Requesting every key as a string fills the cache at startup, so later change
                // events can detect differences for all known keys.
                GetValue<string>(key);
            }
        }

        /// <inheritdoc/>
        public event EventHandler<ConfigValuesChangedEventArgs> ConfigChanged;

        /// <inheritdoc />
        public IEnumerable<string> GetKeys()
        {
            return _generator.Keys();
        }

        /// <inheritdoc />
        public T GetValue<T>(string key)
        {
            // The cache holds one result per key regardless of type; a request for another type
            // re-resolves and replaces the cached entry, so alternating types never stay cached
            // together.
            if (_resultCache.TryGetValue(key, out var result) && result.Request.RequestedFormat == typeof(T))
            {
                return result.GetFormattedValue<T>();
            }
            var translation = _translationBuilder.Build(key);

            var request = new ConfigurationRequest(typeof(T), key, translation.TranslatedDialects);
            return RequestValueAndCache(request).GetFormattedValue<T>();
        }

        /// <summary>
        /// Given a request, get the value from the <see cref="IConfiguration"/> process. Cache it.
        /// </summary>
        /// <param name="request">The object that contains all of the information necessary to retrieve the requested configuration value.</param>
        /// <param name="logResolvesInTrace">Indicates whether or not to log the successful resolution of configuration in trace (default: <value>true</value>).</param>
        /// <returns>The result of the configuration request.</returns>
        public ConfigurationResult RequestValueAndCache(ConfigurationRequest request, bool logResolvesInTrace = true)
        {
            var result = RequestValue(request, logResolvesInTrace);
            // The latest resolution always replaces any earlier cached entry for the same key.
            _resultCache.AddOrUpdate(request.OriginalKey, result, (key, existing) => result);

            return result;
        }

        /// <summary>
        /// Queries all the registered services and values in order and returns the first
        /// value found.
        /// </summary>
        /// <param name="request">The object that contains all of the information necessary to retrieve the requested configuration value.</param>
        /// <param name="logResolvesInTrace">Indicates whether or not to log the successful resolution of configuration in trace (default: <value>true</value>).</param>
        /// <returns>The result of the configuration request.</returns>
        public ConfigurationResult RequestValue(ConfigurationRequest request, bool logResolvesInTrace = true)
        {
            // Find the first service/value pair that returns a value.
            foreach (var provider in _providersContainer.GetOrderedProviders())
            {
                var response = provider.HandleRequest(request);

                // Apply any necessary final overrides that need to be performed before returning the configuration value.
                foreach (var overrider in _valueOverridersContainer.GetOverrides())
                {
                    // Overriders run on every response, including unhandled ones, so they can
                    // still mark a response handled before the check below.
                    overrider.ApplyOverrides(request, response);
                }

                // No value in this pair, keep going.
                if (!response.Handled)
                {
                    continue;
                }

                // Perform the value conversion
                if (!_valueConvertersContainer.TryConvert(request.RequestedFormat, response.Value, out var value))
                {
                    // A value that cannot be converted to the requested type is treated like a
                    // missing value, and lower-priority providers are tried.
                    continue;
                }

                var finalDisplayValue = response.Value;

                if (logResolvesInTrace)
                {
                    // Remap sensitive keys when logging.
                    if (_generator.IsSensitive(request.OriginalKey))
                    {
                        // Only the trace text is redacted; the returned result still carries the
                        // real value.
                        finalDisplayValue = "*REDACTED*";
                    }

                    Logger.Trace(() => $"Key '{request.OriginalKey}' " + $"using translation '{response.SourceTranslation}' ({response.Dialect}) " + $"successfully resolved value '{finalDisplayValue}' ({request.RequestedFormat.Name}) from provider '{provider.FriendlyName}'.");
                }

                return ConfigurationResult.Handled(value, request, response, provider);
            }

            Logger.Trace(() => $"Key '{request.OriginalKey}' failed to resolve to a value, " + "a default value for the requested data-type (" + $"{request.RequestedFormat.Name}) will be returned.");

            // When no provider yields a convertible value, the type's default is returned and
            // cached like any other result.
            return ConfigurationResult.Unhandled(_valueConvertersContainer.GetDefaultValue(request.RequestedFormat), request);
        }

        /// <inheritdoc />
        public bool IsCached(string key, Type format)
        {
            return _resultCache.TryGetValue(key, out var result) && result.Request.RequestedFormat == format;
        }

        private void ValueSourceOnSourceChanged(object sender, SourceChangedEventArgs e)
        {
            OnConfigChanged(sender.GetType());
        }

        /// <summary>
        /// Any code that performs updates on cached configuration values as
        /// a result of an external updated event should reside here.
        /// </summary>
        /// <param name="senderType">The type that raised the event.</param>
        protected virtual void OnConfigChanged(Type senderType)
        {
            Logger.Trace(() => $"Responding to a change event from '{senderType.FullName}'.");
            // Update any cached results for keys to which providers actually
            // returned changed values.
            var updatedKeys = new List<string>();
            try
            {
                // Each loop pass replaces the cache entry for its key, but the key set does not
                // change, so every original key is visited once.
                foreach (var originalResponse in _resultCache.Values)
                {
                    // Trace logging is turned off here so a refresh of every key does not flood
                    // the log on each change event.
                    var newResponse = RequestValueAndCache(originalResponse.Request, false);

                    // Compares the raw provider values by reference equality on object, not
                    // converted results; an unhandled result has no response, so null against null
                    // counts as unchanged.
                    if (newResponse.Response?.Value == originalResponse.Response?.Value)
                    {
                        continue;
                    }

                    updatedKeys.Add(newResponse.Request.OriginalKey);
                }
            }
            catch (Exception e)
            {
                // A failure partway through leaves keys refreshed so far updated in the cache;
                // listeners still hear about the keys collected before the failure.
                Logger.Trace(e, "An unexpected error occurred while responding to a provider change event.");
            }

            if (updatedKeys.Count <= 0)
            {
                return;
            }

            // Raise an event to notify anyone interested in the change
            ConfigChanged?.Invoke(this, new ConfigValuesChangedEventArgs(updatedKeys));
        }
    }
}
