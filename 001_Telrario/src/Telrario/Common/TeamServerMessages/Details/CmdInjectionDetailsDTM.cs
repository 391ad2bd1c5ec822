/*
 * Data contract record for a command string and an integer start/end index pair, serialized as
 * "command", "startIndex" and "endIndex". It also holds an attached UserInputDTM.
 */
using System.Xml.Serialization;
using System.Runtime.Serialization;

using Telrario.Common.TeamServerMessages.ApplicationActivity;

namespace Telrario.Common.TeamServerMessages.Details
{
	[System.Runtime.Serialization.DataContract]
	public record CmdInjectionDetailsDTM
  {
		[System.Runtime.Serialization.DataMember(Name = "command")]
		public string Command { get; set; }

		[System.Runtime.Serialization.DataMember(Name = "startIndex")]
		public int StartIndex { get; set; }

		[System.Runtime.Serialization.DataMember(Name = "endIndex")]
		public int EndIndex { get; set; }

		/// <summary>
		/// Both attributes exclude Input, so it appears in neither data contract nor XML output.
		/// </summary>
		[System.Runtime.Serialization.IgnoreDataMember]
		[System.Xml.Serialization.XmlIgnore]
		public UserInputDTM Input { get; set; }

		/// <summary>
		/// Command is the only value set at construction; both indexes stay 0 until assigned.
		/// </summary>
		public CmdInjectionDetailsDTM(string command)
		{
			this.Command = command;
		}
	}
}
