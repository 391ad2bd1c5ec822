/*
 * Data contract record pairing two strings, serialized as "publicId" and "systemId", both null by
 * default.
 */
namespace Telrario.Common.TeamServerMessages.Details
{
	[System.Runtime.Serialization.DataContract]
	public record ExternalEntity
	{
		[System.Runtime.Serialization.DataMember(Name = "publicId")]
		public string PublicId { get; set; }

		[System.Runtime.Serialization.DataMember(Name = "systemId")]
		public string SystemId { get; set; }
	}
}
