/*
 * Data contract describing a method signature: its text, return type, class and method names,
 * argument types, constructor and void flags, an integer flags value, an expression type and an
 * operator. The constructor pre-fills the collection and most strings, so objects built in code
 * serialize with empty values instead of nulls for those members.
 */
using System.Collections.Generic;

namespace Telrario.Common.TeamServerMessages.Finding.Event
{
  [System.Runtime.Serialization.DataContract]
  public class EventSignatureDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "signature")]
    public string Signature { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "returnType")]
    public string ReturnType { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "className")]
    public string ClassName { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "methodName")]
    public string MethodName { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "argTypes")]
    public List<string> ArgTypes { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "constructor")]
    public bool Constructor { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "voidMethod")]
    public bool VoidMethod { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "flags")]
    public int Flags { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "expressionType")]
    public EventExpressionTypeDTM ExpressionType { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "operator")]
    public string Operator { get; set; }

    /// <summary>
    /// ArgTypes, ClassName, MethodName and ReturnType start empty. Signature and Operator are not
    /// set here, so they stay null, and Flags stays 0, until a caller assigns them.
    /// </summary>
    public EventSignatureDTM()
    {
      this.ArgTypes = new List<string>();
      this.ClassName = "";
      this.MethodName = "";
      this.ReturnType = "";
    }
  }
}
