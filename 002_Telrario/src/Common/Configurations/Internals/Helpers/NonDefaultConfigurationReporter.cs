/*
 * Lists configuration keys whose values come from a provider other than the default or internal
 * ones. Each key from the configuration is translated, requested as a string and skipped if
 * unresolved, sourced from a default or internal provider, or null; listed sensitive keys have
 * their value redacted, and each remaining key is yielded with its provider's name and metadata.
 */
using System;
using System.Collections.Generic;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.ValueProviders;

namespace Telrario.Common.Configurations.Internals.Helpers
{
	public class NonDefaultConfigurationReporter
	{
		private readonly IConfiguration _configuration;
		private readonly ITranslationBuilder _translationBuilder;

		public NonDefaultConfigurationReporter(IConfiguration configuration, ITranslationBuilder translationBuilder)
		{
			_configuration = configuration;
			_translationBuilder = translationBuilder;
		}

		/// <summary>
		/// Matched case-insensitively, so "API.Api_Key" is redacted too.
		/// </summary>
		private static readonly HashSet<string> SensitiveKeys = new(StringComparer.OrdinalIgnoreCase)
		{
			"api.api_key",
			"api.service_key",
			"api.proxy.pass",
		};

		// ReSharper disable once MemberCanBePrivate.Global
		public IEnumerable<DefaultConfigurationReporterResult> GetNonDefaultKeys()
		{
			// Lazy iterator: each enumeration queries the configuration again.
			foreach (string key in _configuration.GetKeys())
			{
				Models.Translation translation = _translationBuilder.Build(key);

				ConfigurationRequest request = new(typeof(String), key, translation.TranslatedDialects);
				ConfigurationResult result = _configuration.RequestValue(request, false);

				if (!result.Resolved)
				{
					continue;
				}

				IValueProvider resultProvider = result.Provider;
				// Values supplied by defaults or internals are not overrides, so they are left
				// out.
				if (resultProvider is null || resultProvider is DefaultValueProvider or InternalValueProvider)
				{
					continue;
				}

				ConfigurationResponse response = result.Response;
				if (response is null || response.Value is null)
				{
					continue;
				}


				// Only the value is hidden; the key and provider details are still reported.
				string friendlyResponse = SensitiveKeys.Contains(key) ? "<redacted>" : response.Value;

				yield return new DefaultConfigurationReporterResult(
					key,
					friendlyResponse,
					resultProvider.FriendlyName,
					resultProvider.FriendlyMetadata
				);
			}
		}
	}

	/// <summary>
	/// One reported entry, holding a value that may be "&lt;redacted&gt;".
	/// </summary>
	public record DefaultConfigurationReporterResult(
		String Key,
		String ResponseValue,
		String ProviderFriendlyName,
		String ProviderFriendlyMetadata
	);
}
