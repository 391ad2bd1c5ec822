/*
 * Event data for a source-change notification, with no members beyond EventArgs.
 */
using System;

namespace Telrario.Common.Configurations.Internals.Models
{
    public class SourceChangedEventArgs : EventArgs
    {
        
    }
}
