// Stand-in for WMI's System.Management (Mono has none): see System.Management.csproj.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace System.Management
{
    /// <summary>
    /// Runs a "SELECT props FROM class" query against this machine's figures. An unknown class
    /// fails with ManagementException (synchronously) or ManagementStatus.InvalidClass (observer).
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        /// <summary>
        /// WQL also accepts WHERE and other clauses, but this stub accepts only a select list and a
        /// class name, and anything after the class name fails as an invalid query.
        /// </summary>
        private static readonly Regex QueryPattern = new Regex(@"^\s*select\s+(?<props>.+?)\s+from\s+(?<class>\w+)\s*$", RegexOptions.IgnoreCase);
        private readonly string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        /// <summary>
        /// These options are never read by this stub, whereas the real searcher applies them to the
        /// query.
        /// </summary>
        public EnumerationOptions Options { get; } = new EnumerationOptions();

        public ManagementObjectCollection Get()
        {
            return new ManagementObjectCollection(Run());
        }

        /// <summary>
        /// Delivers each row through ObjectReady on a pool thread, then Completed; a cancel before
        /// the end completes with OperationCanceled.
        /// </summary>
        public void Get(ManagementOperationObserver watcher)
        {
            Task.Run(() =>
            {
                List<ManagementObject> rows;
                try
                {
                    rows = Run();
                }
                catch (ManagementException)
                {
                    watcher.OnCompleted(ManagementStatus.InvalidClass);
                    return;
                }
                catch (Exception)
                {
                    watcher.OnCompleted(ManagementStatus.Failed);
                    return;
                }

                foreach (var row in rows)
                {
                    if (watcher.IsCancelled)
                    {
                        break;
                    }
                    watcher.OnObjectReady(row);
                }
                watcher.OnCompleted(watcher.IsCancelled ? ManagementStatus.OperationCanceled : ManagementStatus.NoError);
            });
        }

        private List<ManagementObject> Run()
        {
            var match = QueryPattern.Match(_query ?? string.Empty);
            if (!match.Success)
            {
                throw new ManagementException("Invalid query: " + _query);
            }

            var rows = ReadClass(match.Groups["class"].Value);
            var props = match.Groups["props"].Value.Split(',').Select(p => p.Trim()).ToList();
            if (props.Count == 1 && props[0] == "*")
            {
                return rows.Select(r => new ManagementObject(r)).ToList();
            }
            return rows.Select(r => new ManagementObject(props.ToDictionary(p => p, p => r.TryGetValue(p, out var v) ? v : null, StringComparer.OrdinalIgnoreCase))).ToList();
        }

        private static List<Dictionary<string, object>> ReadClass(string className)
        {
            // Only these four classes exist in this stub, and they are filled from /proc and
            // DriveInfo instead of from WMI.
            switch (className.ToLowerInvariant())
            {
                case "win32_physicalmemory":
                    // WMI gives one Win32_PhysicalMemory row per memory module, but this stub
                    // gives a single row holding the machine's total memory in bytes.
                    return new List<Dictionary<string, object>> { Row("Capacity", (ulong)MemInfoKb("MemTotal") * 1024) };
                case "win32_operatingsystem":
                    return new List<Dictionary<string, object>>
                    {
                        Row("FreePhysicalMemory", (ulong)MemInfoKb("MemAvailable"),
                            "TotalVirtualMemorySize", (ulong)(MemInfoKb("MemTotal") + MemInfoKb("SwapTotal")),
                            "FreeVirtualMemory", (ulong)(MemInfoKb("MemAvailable") + MemInfoKb("SwapFree")))
                    };
                case "win32_logicaldisk":
                    // In WMI, Name and DeviceID are drive letters such as C: with no trailing
                    // separator, while here both are DriveInfo.Name, and drives that are not ready
                    // are left out.
                    return DriveInfo.GetDrives().Where(d => d.IsReady && d.TotalSize > 0)
                        .Select(d => Row("Name", d.Name, "DeviceID", d.Name, "VolumeName", d.VolumeLabel,
                            "FreeSpace", (ulong)d.TotalFreeSpace, "Size", (ulong)d.TotalSize))
                        .ToList();
                case "win32_processor":
                    return Processors();
                default:
                    throw new ManagementException("Invalid class: " + className);
            }
        }

        private static Dictionary<string, object> Row(params object[] pairs)
        {
            var row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < pairs.Length; i += 2)
            {
                row[(string)pairs[i]] = pairs[i + 1];
            }
            return row;
        }

        /// <summary>
        /// A /proc/meminfo figure in KB ("MemTotal:  16314420 kB"); 0 when the line is missing.
        /// </summary>
        private static long MemInfoKb(string key)
        {
            var line = File.ReadAllLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith(key + ":", StringComparison.Ordinal));
            return line == null ? 0 : long.Parse(line.Substring(key.Length + 1).Trim().Split(' ')[0]);
        }

        /// <summary>
        /// One row per physical package in /proc/cpuinfo, with its model name and core count.
        /// </summary>
        private static List<Dictionary<string, object>> Processors()
        {
            var packages = new Dictionary<string, Dictionary<string, object>>();
            var entries = File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var entry in entries)
            {
                var fields = entry.Split('\n').Where(l => l.Contains(":"))
                    .GroupBy(l => l.Substring(0, l.IndexOf(':')).Trim())
                    .ToDictionary(g => g.Key, g => g.First().Substring(g.First().IndexOf(':') + 1).Trim());
                if (!fields.ContainsKey("processor"))
                {
                    continue;
                }

                fields.TryGetValue("physical id", out var package);
                package = package ?? "0";
                if (!packages.TryGetValue(package, out var row))
                {
                    // ARM kernels give no model name, only the implementer and part codes.
                    fields.TryGetValue("model name", out var name);
                    fields.TryGetValue("CPU implementer", out var implementer);
                    fields.TryGetValue("CPU part", out var part);
                    name = name ?? (implementer != null ? $"CPU implementer {implementer}, part {part}" : string.Empty);
                    row = Row("Name", name, "NumberOfCores", 0u);
                    packages[package] = row;
                }

                // "cpu cores" gives the package's cores; without it each logical processor counts.
                row["NumberOfCores"] = fields.TryGetValue("cpu cores", out var cores) ? uint.Parse(cores) : (uint)row["NumberOfCores"] + 1;
            }
            return packages.Values.ToList();
        }

        public void Dispose()
        {
        }
    }

    public class EnumerationOptions
    {
        public bool ReturnImmediately { get; set; } = true;
        public TimeSpan Timeout { get; set; } = TimeSpan.MaxValue;
    }

    public class ManagementObjectCollection : IEnumerable<ManagementBaseObject>, IDisposable
    {
        private readonly List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public int Count => _objects.Count;

        public IEnumerator<ManagementBaseObject> GetEnumerator() => _objects.Cast<ManagementBaseObject>().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }
}
