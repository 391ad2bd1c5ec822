/*
 * Record that extends CmdInjectionDetailsDTM, adding a "findings" list alongside the inherited
 * command and index members.
 */
using System.Collections.Generic;

namespace Telrario.Common.TeamServerMessages.Details
{
	[System.Runtime.Serialization.DataContract]
	public record CmdInjectionSemanticDTM : CmdInjectionDetailsDTM
  {
		[System.Runtime.Serialization.DataMember(Name = "findings")]
		public List<Finding> Findings { get; set; }

		/// <summary>
		/// Only passes the command to the base; Findings stays null until assigned.
		/// </summary>
		public CmdInjectionSemanticDTM(string command) : base(command)
		{
		}
	}
}
