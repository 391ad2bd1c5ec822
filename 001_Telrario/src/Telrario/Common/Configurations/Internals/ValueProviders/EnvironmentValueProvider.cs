/*
 * Resolves a configuration request from process environment variables. It tries each
 * Environment-dialect spelling of the key through an environment wrapper and answers with the
 * first non-empty value found.
 */
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.ValueProviders
{
    /// <summary>
    /// Configuration provider for environment variables.
    /// </summary>
    public class EnvironmentValueProvider : ValueProvider
    {
        private readonly IEnvironmentWrap _environmentWrap;

        public override int Order => 10;
        public override string FriendlyName => "environment";

        /// <summary>
        /// This provider passes no source to the base class, so its Source stays null.
        /// </summary>
        public EnvironmentValueProvider(IEnvironmentWrap environmentWrap)
        {
            _environmentWrap = environmentWrap;
        }

        public override ConfigurationResponse HandleRequest(ConfigurationRequest request)
        {
            foreach (var translatedDialect in request.GetDialect(KeyDialect.Environment))
            {
                // A variable that is set but empty counts as missing, so the loop moves on to the
                // next spelling.
                if (_environmentWrap.GetEnvironmentVariable(translatedDialect.Key) is string value && !string.IsNullOrEmpty(value))
                {
                    return Handled(value, translatedDialect);
                }
            }

            return NotFound();
        }
    }
}
