/*
 * Narrow environment abstraction exposing only special folder path lookup.
 */
using System;

namespace Telrario.RemoteServices.Wrappers
{
    public interface ITrayEnvironmentWrap
    {
        string GetFolderPath(Environment.SpecialFolder specialFolderType);
    }
}
