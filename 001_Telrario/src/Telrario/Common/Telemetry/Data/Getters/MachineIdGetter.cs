using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;

namespace Telrario.Common.Telemetry.Data.Getters
{
    public interface IUniqueIdGetter
    {
        /// <summary>
        /// An id that stays the same for this machine, or null.
        /// </summary>
        string GetUniqueId();
    }

    /// <summary>
    /// The address of the first working network adapter that is not the loopback.
    /// </summary>
    public class MacAddressGetter : IUniqueIdGetter
    {
        public string GetUniqueId()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(a => a.Length > 0);
        }
    }

    /// <summary>
    /// The instance id Azure App Service gives each of its instances.
    /// </summary>
    public class AzureUniqueIdGetter : IUniqueIdGetter
    {
        private readonly IEnvironmentWrap _environmentWrap;

        public AzureUniqueIdGetter(IEnvironmentWrap environmentWrap)
        {
            _environmentWrap = environmentWrap;
        }

        public string GetUniqueId() => _environmentWrap.GetEnvironmentVariable("WEBSITE_INSTANCE_ID");
    }

    public interface IUniqueIdGetterFactory
    {
        IUniqueIdGetter Create();
    }

    public class UniqueIdGetterFactory : IUniqueIdGetterFactory
    {
        private readonly IRuntimeUtil _runtimeUtil;
        private readonly IEnvironmentWrap _environmentWrap;

        public UniqueIdGetterFactory(IRuntimeUtil runtimeUtil, IEnvironmentWrap environmentWrap)
        {
            _runtimeUtil = runtimeUtil;
            _environmentWrap = environmentWrap;
        }

        public IUniqueIdGetter Create()
        {
            return _runtimeUtil.AzureEnvironment ? new AzureUniqueIdGetter(_environmentWrap) : new MacAddressGetter();
        }
    }

    /// <summary>
    /// The anonymous machine id: a SHA-256 hash of the machine's unique id (the machine name when
    /// it has none), so the id itself is never sent.
    /// </summary>
    public class MachineIdGetter
    {
        private readonly IUniqueIdGetterFactory _uniqueIdGetterFactory;

        public MachineIdGetter(IUniqueIdGetterFactory uniqueIdGetterFactory)
        {
            _uniqueIdGetterFactory = uniqueIdGetterFactory;
        }

        public Task<string> GetMachineIdAsync(CancellationToken cancellationToken = default)
        {
            var uniqueId = _uniqueIdGetterFactory.Create().GetUniqueId() ?? Environment.MachineName;
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(uniqueId));
                return Task.FromResult(BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant());
            }
        }
    }
}
