using Telrario.Common.Wrappers;

namespace Telrario.Common.Telemetry.Data.Getters
{
    /// <summary>
    /// Reads a value of Windows' own registry keys; "Unknown" where the value is missing.
    /// </summary>
    public abstract class WindowsRegistryGetter
    {
        protected const string CurrentVersionKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion";

        private readonly IRegistryWrap _registryWrap;

        protected WindowsRegistryGetter(IRegistryWrap registryWrap)
        {
            _registryWrap = registryWrap;
        }

        protected string GetValue(string keyName, string valueName)
        {
            var value = _registryWrap.IsAvailable ? _registryWrap.GetValue(keyName, valueName, null) : null;
            return value?.ToString() ?? "Unknown";
        }
    }

    /// <summary>
    /// "Client", "Server" or "Server Core".
    /// </summary>
    public class InstallationTypeGetter : WindowsRegistryGetter
    {
        public InstallationTypeGetter(IRegistryWrap registryWrap) : base(registryWrap)
        {
        }

        public string GetInstallationType() => GetValue(CurrentVersionKey, "InstallationType");
    }

    /// <summary>
    /// "WinNT" (workstation), "ServerNT" or "LanmanNT" (domain controller).
    /// </summary>
    public class ProductTypeGetter : WindowsRegistryGetter
    {
        public ProductTypeGetter(IRegistryWrap registryWrap) : base(registryWrap)
        {
        }

        public string GetProductType() => GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType");
    }

    public class OsBuildVersionGetter : WindowsRegistryGetter
    {
        public OsBuildVersionGetter(IRegistryWrap registryWrap) : base(registryWrap)
        {
        }

        public string GetBuildVersion() => GetValue(CurrentVersionKey, "CurrentBuild");
    }

    public class OsInformation
    {
        public string Name { get; set; }

        public string Version { get; set; }
    }

    /// <summary>
    /// The product name and display version Windows records for itself (e.g. "Windows Server 2022
    /// Datacenter", "21H2"); either is null when not recorded.
    /// </summary>
    public class OsInformationGetter : WindowsRegistryGetter
    {
        public OsInformationGetter(IRegistryWrap registryWrap) : base(registryWrap)
        {
        }

        public OsInformation GetOsVersion()
        {
            var name = GetValue(CurrentVersionKey, "ProductName");
            var version = GetValue(CurrentVersionKey, "DisplayVersion");
            return new OsInformation
            {
                Name = name == "Unknown" ? null : name,
                Version = version == "Unknown" ? null : version
            };
        }
    }
}
