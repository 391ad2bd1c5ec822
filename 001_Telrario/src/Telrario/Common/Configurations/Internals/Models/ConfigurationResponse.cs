/*
 * Records what one value provider reported for a request: whether it handled it, the raw string
 * value and the handler type. It can also hold the translated key and the dialect that produced
 * the value.
 */
using System;

namespace Telrario.Common.Configurations.Internals.Models
{
    public class ConfigurationResponse
    {
        public bool Handled { get; set; }
        public string Value { get; set; }
        public Type Handler { get; set; }
        public string SourceTranslation { get; set; }
        
        public KeyDialect? Dialect { get; set; }

        public ConfigurationResponse(bool isHandled, string value, Type handler, string sourceTranslation = null, KeyDialect? dialect = null)
        {
            Handled = isHandled;
            Value = value;
            Handler = handler;
            SourceTranslation = sourceTranslation;
            Dialect = dialect;
        }

        /// <summary>
        /// Value and Dialect do not appear in this text.
        /// </summary>
        public override string ToString() => $"{nameof(Handled)}: {Handled}, {nameof(Handler)}: {Handler}, {nameof(SourceTranslation)}: {SourceTranslation}";
    }
}
