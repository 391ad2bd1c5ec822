/*
 * Works out the highest .NET Framework version installed on the machine by reading the framework
 * setup keys through the registry wrapper, and caches the answer on the instance.
 * GetInstalledVersion walks the subkeys of the setup key. The "v4" subkey is resolved by
 * Get45PlusReleaseValue from its numeric Release value. Every other subkey beginning with "v" goes
 * to GetSub45VersionValue, which reads Install and Version values and recurses into child keys
 * when they are absent. A missing key, an unexpected value or an empty result ends in an
 * exception, and nothing is cached in that case.
 */
using System;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;

namespace Telrario.AgentServices.Utilities
{
    /// <summary>
    /// A utility for providing the most-recent installed version of the .NET Framework, read from the registry
    /// </summary>
    public class NetFrameworkVersionProvider : INetFrameworkVersionProvider
    {
        private readonly IRegistryWrap _registryWrap;
        /// <summary>
        /// Holds the result of the first successful lookup. Later calls return it without touching
        /// the registry, so a registry change after that is not seen.
        /// </summary>
        private Version _highestInstalledVersion;

        public NetFrameworkVersionProvider(IRegistryWrap registryWrap)
        {
            this._registryWrap = registryWrap;
        }

        public Version GetInstalledVersion()
        {
            if (_highestInstalledVersion != null) return _highestInstalledVersion;

            // The maximum is built in a local and cached only once complete, so a lookup that
            // throws part way leaves nothing cached.
            Version highestInstalledVersion = null;
            using (var key = _registryWrap.GetKey("SOFTWARE\\Microsoft\\NET Framework Setup\\NDP\\"))
            {
                if (key == null)
                {
                    throw new Exception(".NET Framework base set up key was not found.");
                }

                var subKeyNames = key.GetSubKeyNames();
                for (var i = 0; i < subKeyNames.Length; i++)
                {
                    var subKeyName = subKeyNames[i];
                    // The "v4" result replaces whatever maximum was found so far instead of being
                    // compared with it. This relies on 4.5 and later outranking every version the
                    // other branch accepts, which is at most 4.0. Names not starting with "v" are
                    // skipped.
                    if (subKeyName == "v4")
                    {
                        highestInstalledVersion = Get45PlusReleaseValue(key);
                    }
                    else if (subKeyName.StartsWith("v"))
                    {
                        // May return null when neither the key nor any child holds Install and
                        // Version. With an existing maximum the comparison is then false; with
                        // none, null is stored again, so nothing changes.
                        var installedVersion = GetSub45VersionValue(key, subKeyName);

                        if (highestInstalledVersion == null || installedVersion > highestInstalledVersion)
                        {
                            highestInstalledVersion = installedVersion;
                        }
                    }
                }
            }

            // Reached when no subkey yielded a version, for example a setup key with no "v"
            // subkeys.
            if (highestInstalledVersion == null)
            {
                throw new Exception("Unable to determine .NET Framework version.");
            }

            return _highestInstalledVersion = highestInstalledVersion;
        }

        //From: https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed
        private static Version Get45PlusReleaseValue(IRegistryKeyWrap key)
        {
            using (var v4FullKey = key.OpenSubKey("v4\\Full\\"))
            {
                if (v4FullKey == null)
                {
                    throw new Exception(".NET Framework version 4.5+ install key was not found in registry.");
                }

                // Read as a nullable int so a missing Release value gives null rather than failing
                // the cast.
                var releaseKeyValue = (int?)v4FullKey.GetValue("Release", null);
                if (releaseKeyValue == null)
                {
                    throw new Exception(".NET Framework version 4.5+ Release value was not found in registry.");
                }

                // Thresholds are tested from highest to lowest and the first one met wins. A
                // Release of 461000 fails 528040, 461808 and 461308 but meets 460798, giving 4.7.
                if (releaseKeyValue >= 528040)
                {
                    return new Version(4, 8);
                }

                // Check for .NET Framework version 4.7.2 or later.
                if (releaseKeyValue >= 461808)
                {
                    return new Version(4, 7, 2);
                }

                // Check for .NET Framework version 4.7.1 or later.
                if (releaseKeyValue >= 461308)
                {
                    return new Version(4, 7, 1);
                }

                // Check for .NET Framework version 4.7.0 or later.
                if (releaseKeyValue >= 460798)
                {
                    return new Version(4, 7);
                }

                // Check for .NET Framework version 4.6.2 or later.
                if (releaseKeyValue >= 394802)
                {
                    return new Version(4, 6, 2);
                }

                // Check for .NET Framework version 4.6.1 or later.
                if (releaseKeyValue >= 394254)
                {
                    return new Version(4, 6, 1);
                }

                // Check for .NET Framework version 4.6.0 or later.
                if (releaseKeyValue >= 393295)
                {
                    return new Version(4, 6);
                }

                // Check for .NET Framework version 4.5.2 or later.
                if (releaseKeyValue >= 379893)
                {
                    return new Version(4, 5, 2);
                }

                // Check for .NET Framework version 4.5.1 or later.
                if (releaseKeyValue >= 378675)
                {
                    return new Version(4, 5, 1);
                }

                // Check for .NET Framework version 4.5 or later.
                if (releaseKeyValue >= 378389)
                {
                    return new Version(4, 5);
                }

                // This code should never execute. A non-null release key should mean
                // that 4.5 or later is installed.
                throw new Exception($"Unknown .NET Framework release value {releaseKeyValue} was found in registry.");
            }
        }

        //From: https://docs.microsoft.com/en-us/dotnet/framework/migration-guide/how-to-determine-which-versions-are-installed
        private static Version GetSub45VersionValue(IRegistryKeyWrap key, string versionKeyName)
        {
            using (var versionKey = key.OpenSubKey(versionKeyName))
            {
                if (versionKey == null)
                {
                    throw new Exception("Could not find .NET Framework version key " + versionKeyName + ".");
                }

                // Missing values fall back to 0 and an empty string, which send the key to the
                // recursive branch below.
                var install = (int)versionKey.GetValue("Install", 0);
                var strVersion = (string)versionKey.GetValue("Version", "");

                if (!string.IsNullOrEmpty(strVersion) && install != 0)
                {
                    // Throws if the text is not a valid version string. Only major and minor are
                    // kept afterwards, so "3.5.30729.4926" becomes 3.5.
                    var version = new Version(strVersion);
                    // Only these major.minor pairs are accepted here. Anything else, including 4.5
                    // or later written in a Version value, throws rather than being returned.
                    if ((version.Major == 1 && version.Minor == 0)
                        || (version.Major == 1 && version.Minor == 1)
                        || (version.Major == 2 && version.Minor == 0)
                        || (version.Major == 3 && version.Minor == 0)
                        || (version.Major == 3 && version.Minor == 5)
                        || (version.Major == 4 && version.Minor == 0))
                    {
                        return new Version(version.Major, version.Minor);
                    }
                    else
                    {
                        throw new Exception(
                            $"Unexpected .NET Framework major version {version.Major}.{version.Minor} when checking for pre-4.5 versions.");
                    }
                }
                else
                {
                    // Children are searched depth first in the order the registry returns their
                    // names. The first version found is returned, not the highest among them, and
                    // a child that cannot be opened throws.
                    foreach (var subKeyName in versionKey.GetSubKeyNames())
                    {
                        var version = GetSub45VersionValue(versionKey, subKeyName);

                        if (version != null)
                        {
                            return version;
                        }
                    }

                    // Null tells the caller this branch held no version; GetInstalledVersion
                    // treats it as no candidate.
                    return null;
                }
            }
        }
    }
}
