using System;
using System.Collections.Generic;
using Telrario.AgentServices.Model.ApplicationUpdate;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.SensorsMessages;
using Telrario.RemoteServices.DataContracts;
using Newtonsoft.Json;

namespace Telrario.AgentServices.Model
{
	/// <summary>
	/// An application tracked by the agent, identified by its physical path. Request and analysis
	/// state live in its AppUpdate.
	/// </summary>
	public class ApplicationDefinition
	{
		public bool IsIisExpress { get; set; }
		/// <summary>
		/// "unknown" stays in place until a name arrives from an update.
		/// </summary>
		public string AppName { get; set; } = "unknown";
		public ApplicationStatus Status { get; set; }
		public AppUpdate AppUpdate { get; set; } = new AppUpdate();
		public List<string> Directories { get; set; } = new List<string>();
		/// <summary>
		/// This is the key in ApplicationCollection. Changing it after the application has been
		/// added does not re-key the entry.
		/// </summary>
		public string PhysicalPath { get; set; }

		/// <summary>
		/// True if the sensors were the only source of IIS information.
		/// ReflectedIIS was unable to find the specified process, but
		/// an application has associated sensors connections.
		/// </summary>
		public bool IsDetectedBySensorsOnly { get; set; }

		/// <summary>
		/// These are pass-throughs to AppUpdate, so replacing AppUpdate resets the values they
		/// report.
		/// </summary>
		public bool IsAppAnalyzed => AppUpdate.IsAppAnalyzed;

		public int RequestCount => AppUpdate.RequestCount;

		public DateTime TimeOfLastChange => AppUpdate.TimeOfLastChange;

		public ApplicationDefinition(string physicalPath)
		{
			PhysicalPath = physicalPath;
		}
	}
}
