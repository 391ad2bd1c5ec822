using System;

namespace Telrario.AgentServices.Model
{
    /// <summary>
    /// An installed .NET Framework version with its service pack, as read from the registry.
    /// </summary>
    public class FrameworkVersionData
    {
        public Version Version { get; }
        public string ServicePack { get; }

        public FrameworkVersionData(Version version, string servicePack)
        {
            Version = version;
            ServicePack = servicePack;
        }

        /// <summary>
        /// For example "3.5.30729.4926 SP1"; no suffix when there is no service pack.
        /// </summary>
        public override string ToString() =>
            string.IsNullOrEmpty(ServicePack) || ServicePack == "0" ? Version.ToString() : $"{Version} SP{ServicePack}";
    }
}
