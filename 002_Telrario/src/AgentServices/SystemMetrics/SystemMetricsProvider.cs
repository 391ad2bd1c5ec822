namespace Telrario.AgentServices.SystemMetrics {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Threading.Tasks;

    using Telrario.AgentServices.Utilities;

    /// <summary>
    /// A class for getting system metrics related to the host machine's memory and storage using WMI.
    /// </summary>
    public class SystemMetricsProvider : ISystemMetricsProvider {
        /// <summary>
        /// Gets the total physical memory in kilobytes using WMI.
        /// </summary>
        /// <param name="cancellationToken"> The cancellation token. </param>
        /// <returns> A <see cref="long"/> indicating the total physical memory of the host machine. </returns>
        public async Task<long> GetTotalPhysicalMemoryKb(CancellationToken cancellationToken = default) {
            using (var searcher = new ManagementObjectSearcher("SELECT Capacity FROM Win32_PhysicalMemory")) {
                // Win32_PhysicalMemory returns one row per memory module, so the capacities are
                // added up. With no rows the sum is zero, and a null Capacity also counts as zero
                // because Convert.ToInt64 maps null to zero.
                var memoryInBytes = ((await searcher.GetAsync(cancellationToken))
                                     .Cast<ManagementObject>()
                                     .Sum(x => Convert.ToInt64(x.Properties["Capacity"].Value)));
                // WMI reports Capacity in bytes, so this divides by 1024 to match the other
                // methods. The division truncates, so for example 17179869184 bytes becomes
                // 16777216 KB and any remainder under 1024 bytes is dropped.
                return memoryInBytes / 1024;
            }
        }

        /// <summary>
        /// Gets the amount of free physical memory in kilobytes using WMI.
        /// </summary>
        /// <param name="cancellationToken"> The cancellation token. </param>
        /// <returns> A <see cref="long"/> indicating the amount of free physical memory of the host machine. </returns>
        public async Task<long> GetFreePhysicalMemoryKb(CancellationToken cancellationToken = default) {
            using (var searcher = new ManagementObjectSearcher("SELECT FreePhysicalMemory FROM Win32_OperatingSystem")) {
                // Win32_OperatingSystem already reports this value in kilobytes, so it needs no
                // scaling. The Sum is a way of reading the single row, and it returns zero if no
                // row comes back.
                return(await searcher.GetAsync(cancellationToken))
                .Cast<ManagementObject>()
                .Sum(x => Convert.ToInt64(x.Properties["FreePhysicalMemory"].Value));
            }
        }

        /// <summary>
        /// Gets the total virtual memory in kilobytes using WMI.
        /// </summary>
        /// <param name="cancellationToken"> The cancellation token. </param>
        /// <returns> A <see cref="long"/> indicating the total virtual memory of the host machine. </returns>
        public async Task<long> GetTotalVirtualMemoryKb(CancellationToken cancellationToken = default) {
            using (var searcher = new ManagementObjectSearcher("SELECT TotalVirtualMemorySize FROM Win32_OperatingSystem")) {
                return (await searcher.GetAsync(cancellationToken))
                .Cast<ManagementObject>()
                .Sum(x => Convert.ToInt64(x.Properties["TotalVirtualMemorySize"].Value));
            }
        }

        /// <summary>
        /// Gets the amount of free virtual memory in kilobytes using WMI.
        /// </summary>
        /// <param name="cancellationToken"> The cancellation token. </param>
        /// <returns> A <see cref="long"/> indicating the amount of free virtual memory of the host machine. </returns>
        public async Task<long> GetFreeVirtualMemoryKb(CancellationToken cancellationToken = default) {
            using (var searcher = new ManagementObjectSearcher("SELECT FreeVirtualMemory FROM Win32_OperatingSystem")) {
                return (await searcher.GetAsync(cancellationToken))
                .Cast<ManagementObject>()
                .Sum(x => Convert.ToInt64(x.Properties["FreeVirtualMemory"].Value));
            }
        }

        /// <summary>
        /// Gets the logical disk information using WMI.
        /// </summary>
        /// <param name="cancellationToken"> The cancellation token. </param>
        /// <returns> A list of <see cref="ILogicalDiskInfo"/>. </returns>
        public async Task<IReadOnlyList<ILogicalDiskInfo>> GetDiskInfo(CancellationToken cancellationToken = default) {
            var disks = new List<ILogicalDiskInfo>();

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_LogicalDisk")) {
                foreach (var obj in await searcher.GetAsync(cancellationToken)) {
                    // Disks are keyed by their root ("C:" becomes "C:\"), the form the job
                    // matches against; a drive without a name is skipped.
                    var name = obj["Name"]?.ToString();
                    if (name != null) {
                        var root = name.EndsWith(Path.DirectorySeparatorChar.ToString()) ? name : name + Path.DirectorySeparatorChar;
                        // A disk is listed only when both FreeSpace and Size parse as numbers, and
                        // a null value makes TryParse fail. The values stay in bytes, unlike the
                        // memory figures, which are in kilobytes.
                        if (long.TryParse(obj["FreeSpace"]?.ToString(), out var freeSpace) &&
                            long.TryParse(obj["Size"]?.ToString(), out var size))
                        {
                            var disk = new LogicalDiskInfo(root, freeSpace, size);
                            disks.Add(disk);
                        }
                    }
                }
            }

            // The result is always a list and never null. It is empty when no drive passes
            // the checks above.
            return disks;
        }
    }
}
