/*
 * Thread-safe set of application definitions keyed by physical path, with a flag telling whether
 * remote notifications should be sent.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Telrario.AgentServices.Model.ApplicationUpdate;
using Telrario.Common.SensorsMessages;
using Newtonsoft.Json;

namespace Telrario.AgentServices.Model
{
	public class ApplicationCollection : IEnumerable<ApplicationDefinition>
	{
		public bool ShouldSendRemoteNotifications { get; private set; }
		/// <summary>
		/// Builds a new list on each call, so callers get a copy of the keys as they were at that
		/// moment.
		/// </summary>
		public List<string> Keys => _applications.Keys.ToList();

		private readonly ConcurrentDictionary<string, ApplicationDefinition> _applications = new ConcurrentDictionary<string, ApplicationDefinition>();

		public ApplicationDefinition this[string appPhysPath] => GetByPhysicalPath(appPhysPath);

		public void SetShouldSendRemoteNotifications(bool value)
		{
			ShouldSendRemoteNotifications = value;
		}

		/// <summary>
		/// The first definition added for a path wins; a later one with the same PhysicalPath is
		/// silently ignored rather than replacing it.
		/// </summary>
		public void Add(ApplicationDefinition application)
		{
			_applications.TryAdd(application.PhysicalPath, application);
		}

		public bool Remove(string physicalPath)
		{
			return _applications.TryRemove(physicalPath, out _);
		}

		public bool ContainsApplication(string appPhysPath)
		{
			return _applications.ContainsKey(appPhysPath);
		}

		/// <summary>
		/// Returns null when no application has that path; the indexer above goes through here too.
		/// </summary>
		public ApplicationDefinition GetByPhysicalPath(string physicalPath)
		{
			_applications.TryGetValue(physicalPath, out ApplicationDefinition application);

			return application;
		}

		public IEnumerator<ApplicationDefinition> GetEnumerator()
		{
			return _applications.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
