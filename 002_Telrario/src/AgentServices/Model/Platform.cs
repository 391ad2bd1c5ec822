/*
 * Plain holder for the host's detected IIS, IIS Express, operating system and .NET Framework
 * details, all set through the constructor and writable afterwards.
 */
using System;

namespace Telrario.AgentServices.Model
{
	public class Platform
	{
		public bool IISFullPresent { get; set; }
		public int IISMajorVersion { get; set; }
		public bool IsIISExpressInstalled { get; set; }
		public string OSType { get; set; }
		public Version OSVersion { get; set; }
		public Version InstalledNetFrameworkVersion { get; set; }

		public Platform(bool iisFullPresent, int iisMajorVersion, bool isIISExpressInstalled, string osType, Version osVersion, Version installedNetFrameworkVersion)
		{
			IISFullPresent = iisFullPresent;
			IISMajorVersion = iisMajorVersion;
			IsIISExpressInstalled = isIISExpressInstalled;
			OSType = osType;
			OSVersion = osVersion;
			InstalledNetFrameworkVersion = installedNetFrameworkVersion;
		}
	}
}
