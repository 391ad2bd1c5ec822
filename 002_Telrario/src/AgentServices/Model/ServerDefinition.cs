/*
 * Describes one web server process known to the agent: its type, path and name, and the
 * applications found on it, keyed by physical path.
 */
using System;
using Telrario.Common.Configurations;
using Telrario.Common.Logs;
using Telrario.Common.TeamServerMessages;
using Telrario.Common.TeamServerMessages.ServerFeatures;
using Telrario.Common.TeamServerMessages.ServerSupplementalData;
using Telrario.TeamServer.Interfaces;
using Newtonsoft.Json;

namespace Telrario.AgentServices.Model
{
	public class ServerDefinition : IRequestServerInfo
	{
		public string ServerName { get; }
		public ApplicationCollection Applications { get; } = new ApplicationCollection();

		public ServerSupplementalData SupplementalData { get; } = new ServerSupplementalData();

		public event EventHandler<FeatureConfigUpdatedArgs> FeatureConfigUpdated
		{
			add { }
			remove { }
		}

		public ServerFeatureConfig FeatureConfig { get; set; }

		public string ServerType { get; }
		public string ServerPath { get; set; }
		public DateTime ServerActivityLastUpdate { get; set; }

		public ServerDefinition(string serverType, string serverPath, string serverName)
		{
			ServerType = serverType;
			ServerPath = serverPath;
			ServerName = serverName;
		}

		/// <summary>
		/// Case-sensitive match against the same type string the tray update handler assigns when
		/// it creates an IIS Express server.
		/// </summary>
		public bool IsIISExpress() => string.Equals(ServerType, "iis-express", StringComparison.Ordinal);

		public override string ToString()
		{
			// For example, type iis-express, path p and name n give Server Name:'n',
			// Type:'iis-express', Path:'p'.
			return @"Server Name:'" + ServerName + @"', Type:'" + ServerType + @"', Path:'" + ServerPath + "'";
		}
	}
}
