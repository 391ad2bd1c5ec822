/*
 * Data contract record holding an integer start/end pair, serialized as "start" and "end".
 */
namespace Telrario.Common.TeamServerMessages.Details
{
	[System.Runtime.Serialization.DataContract]
	public record DeclaredEntity
  {
		[System.Runtime.Serialization.DataMember(Name = "start")]
		public int Start { get; set; }

		[System.Runtime.Serialization.DataMember(Name = "end")]
		public int End { get; set; }
	}
}
