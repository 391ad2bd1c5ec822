/*
 * Holds the settings of one application pool and merges a newer snapshot of them into itself.
 * UpdateAppPoolWithChanges copies each differing field from the given pool and reports whether
 * anything changed, while UserName and Status are left out of Json serialization.
 */
using System.Collections.Generic;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.RemoteServices.DataContracts;
using Newtonsoft.Json;

namespace Telrario.AgentServices.Model
{
	public class AppPoolInfo
	{
		public List<string> ApplicationNames { get; } = new List<string>();

		public string Name { get; set; }
		public int AppCount { get; set; }
		public bool IntegratedPipelineMode { get; set; }
		public bool X64 { get; set; }
		public string CLRVersion { get; set; }
		public string Identity { get; set; }

		[JsonIgnore]
		public string UserName { get; set; }
		[JsonIgnore]
		public AppPoolStatus Status { get; set; }

		public AppPoolInfo(string name, bool x64, bool integratedPipelineMode, string identity, string clrVersion, string userName)
		{
			Name = name;
			X64 = x64;
			IntegratedPipelineMode = integratedPipelineMode;
			Identity = identity;
			CLRVersion = clrVersion;
			UserName = userName;
		}
		
		/// <summary>
		/// Name and ApplicationNames are never compared or copied. String fields use ordinal,
		/// case-sensitive equality, so a change only in letter case still counts as an update.
		/// </summary>
		internal bool UpdateAppPoolWithChanges(AppPoolInfo appPool)
		{
			var update = false;
			if (X64 != appPool.X64)
			{
				X64 = appPool.X64;
				update = true;
			}

			if (IntegratedPipelineMode != appPool.IntegratedPipelineMode)
			{
				IntegratedPipelineMode = appPool.IntegratedPipelineMode;
				update = true;
			}

			if (UserName != appPool.UserName)
			{
				UserName = appPool.UserName;
				update = true;
			}

			if (Identity != appPool.Identity)
			{
				Identity = appPool.Identity;
				update = true;

				// This runs after the UserName copy above, so a pool switched to
				// ApplicationPoolIdentity ends up with its own pool name as user name, not the
				// incoming UserName.
				if (Identity == "ApplicationPoolIdentity")
				{
					UserName = Name;
				}
			}

			if (CLRVersion != appPool.CLRVersion)
			{
				CLRVersion = appPool.CLRVersion;
				update = true;
			}
			if (AppCount != appPool.AppCount)
			{
				AppCount = appPool.AppCount;
				update = true;
			}
			if (Status != appPool.Status)
			{
				Status = appPool.Status;
				update = true;
			}
			return update;
		}

	}
}
