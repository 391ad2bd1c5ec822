// Stand-in for Microsoft.Web.Administration, the configuration API of IIS (a host program; the
// package is not served here). Written from the agent's own wrappers (AgentServices/AppManager/
// ServerApiWrapper), it offers only what they read: the sites with their applications and virtual
// directories, and the application pools, read from an applicationHost.config file in IIS's own XML
// format (configuration/system.applicationHost/sites and applicationPools). Values an element leaves
// out come from the applicationPoolDefaults / applicationDefaults elements, then from IIS's defaults.
// Read-only: nothing is ever written back.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// The IIS configuration held in one applicationHost.config file, read on first use.
    /// </summary>
    public sealed class ServerManager : IDisposable
    {
        private readonly Lazy<XElement> _applicationHost;

        public ServerManager(string applicationHostConfigurationPath)
        {
            _applicationHost = new Lazy<XElement>(() =>
                XDocument.Load(applicationHostConfigurationPath).Root?.Element("system.applicationHost") ?? new XElement("system.applicationHost"));
        }

        /// <summary>
        /// In file order, as are all lists here.
        /// </summary>
        public IReadOnlyList<Site> Sites =>
            Section("sites").Elements("site").Select(site => new Site(site, Section("sites").Element("applicationDefaults"))).ToList();

        public IReadOnlyList<ApplicationPool> ApplicationPools =>
            Section("applicationPools").Elements("add").Select(pool => new ApplicationPool(pool, Section("applicationPools").Element("applicationPoolDefaults"))).ToList();

        private XElement Section(string name) => _applicationHost.Value.Element(name) ?? new XElement(name);

        public void Dispose()
        {
        }

        /// <summary>
        /// The element's attribute, else the same attribute on the defaults element, else IIS's default.
        /// </summary>
        internal static string Attribute(XElement element, string name, XElement defaults, string iisDefault)
        {
            return (string)element?.Attribute(name) ?? (string)defaults?.Attribute(name) ?? iisDefault;
        }
    }

    public sealed class Site
    {
        internal Site(XElement site, XElement applicationDefaults)
        {
            Name = (string)site.Attribute("name");
            var defaults = site.Element("applicationDefaults") ?? applicationDefaults;
            Applications = site.Elements("application").Select(app => new Application(app, defaults)).ToList();
        }

        public string Name { get; }

        public IReadOnlyList<Application> Applications { get; }
    }

    public sealed class Application
    {
        internal Application(XElement application, XElement defaults)
        {
            Path = (string)application.Attribute("path");
            ApplicationPoolName = ServerManager.Attribute(application, "applicationPool", defaults, string.Empty);
            VirtualDirectories = application.Elements("virtualDirectory").Select(dir => new VirtualDirectory(dir)).ToList();
        }

        public string Path { get; }

        public string ApplicationPoolName { get; }

        public IReadOnlyList<VirtualDirectory> VirtualDirectories { get; }
    }

    public sealed class VirtualDirectory
    {
        internal VirtualDirectory(XElement directory)
        {
            Path = (string)directory.Attribute("path");
            PhysicalPath = (string)directory.Attribute("physicalPath");
        }

        public string Path { get; }

        /// <summary>
        /// As written in the file, environment variables such as %SystemDrive% unexpanded.
        /// </summary>
        public string PhysicalPath { get; }
    }

    public sealed class ApplicationPool
    {
        internal ApplicationPool(XElement pool, XElement defaults)
        {
            Name = (string)pool.Attribute("name");
            ManagedRuntimeVersion = ServerManager.Attribute(pool, "managedRuntimeVersion", defaults, "v4.0");
            Enable32BitAppOnWin64 = bool.Parse(ServerManager.Attribute(pool, "enable32BitAppOnWin64", defaults, "false"));
            ManagedPipelineMode = (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), ServerManager.Attribute(pool, "managedPipelineMode", defaults, "Integrated"), true);
            ProcessModel = new ApplicationPoolProcessModel(pool.Element("processModel"), defaults?.Element("processModel"));
        }

        public string Name { get; }

        /// <summary>
        /// "v4.0", "v2.0", or empty for a pool that runs no managed code.
        /// </summary>
        public string ManagedRuntimeVersion { get; }

        public bool Enable32BitAppOnWin64 { get; }

        public ManagedPipelineMode ManagedPipelineMode { get; }

        public ApplicationPoolProcessModel ProcessModel { get; }
    }

    public sealed class ApplicationPoolProcessModel
    {
        internal ApplicationPoolProcessModel(XElement processModel, XElement defaults)
        {
            IdentityType = (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), ServerManager.Attribute(processModel, "identityType", defaults, "ApplicationPoolIdentity"), true);
            UserName = ServerManager.Attribute(processModel, "userName", defaults, string.Empty);
        }

        public ProcessModelIdentityType IdentityType { get; }

        public string UserName { get; }
    }

    public enum ManagedPipelineMode
    {
        Integrated,
        Classic
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem,
        LocalService,
        NetworkService,
        SpecificUser,
        ApplicationPoolIdentity
    }
}
