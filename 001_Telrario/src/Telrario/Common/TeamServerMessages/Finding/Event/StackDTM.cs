/*
 * Data contract for one stack entry: signature, method, file, line number, type and eval strings,
 * all null until assigned.
 */
namespace Telrario.Common.TeamServerMessages.Finding.Event
{
  [System.Runtime.Serialization.DataContract]
  public class StackDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "signature")]
    public string Signature { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "method")]
    public string Method { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "file")]
    public string File { get; set; }

    /// <summary>
    /// Being nullable, the line number can be left null instead of defaulting to 0 when no value is
    /// known.
    /// </summary>
    [System.Runtime.Serialization.DataMember(Name = "lineNumber")]
    public int? LineNumber { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "type")]
    public string Type { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "eval")]
    public string Eval { get; set; }
  }
}
