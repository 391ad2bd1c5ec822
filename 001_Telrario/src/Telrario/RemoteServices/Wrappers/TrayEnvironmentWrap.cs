/*
 * Passes special-folder lookups straight to Environment.GetFolderPath behind a replaceable
 * interface.
 */
using System;

namespace Telrario.RemoteServices.Wrappers
{
    public class TrayEnvironmentWrap : ITrayEnvironmentWrap
    {
        public string GetFolderPath(Environment.SpecialFolder specialFolderType)
        {
            return Environment.GetFolderPath(specialFolderType);
        }
    }
}
