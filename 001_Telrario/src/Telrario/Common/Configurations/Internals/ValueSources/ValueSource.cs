/*
 * Base for configuration sources, providing an initialization hook and a change event.
 */
using Telrario.Common.Configurations.Internals.Models;
using System;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    public abstract class ValueSource : IValueSource
    {
        public event EventHandler<SourceChangedEventArgs> SourceChanged;
        public bool IsInitialized { get; set; }

        protected virtual void OnSourceChanged(SourceChangedEventArgs e = null)
        {
            // Null arguments are replaced with a fresh instance, so handlers never receive null.
            SourceChanged?.Invoke(this, e ?? new SourceChangedEventArgs());
        }

        public virtual void Initialize()
        {
        }
    }
}
