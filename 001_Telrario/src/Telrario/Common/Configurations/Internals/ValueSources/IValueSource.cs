/*
 * Contract for a configuration source: an Initialize step, a settable initialized flag and a
 * SourceChanged event.
 */
using System;
using Telrario.Common.Configurations.Internals.Models;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    public interface IValueSource
    {
        event EventHandler<SourceChangedEventArgs> SourceChanged;

        bool IsInitialized { get; set; }

        void Initialize();
    }
}
