/*
 * Data contract naming where input came from, as a source type string and a source name. The typed
 * constructor turns an InputOriginSourceType into its string through InputOriginSourceToTeamServer
 * and swaps a null name for an empty one. As a result, an instance built that way never holds null
 * in either member.
 */
namespace Telrario.Common.TeamServerMessages.Finding.Event
{
  [System.Runtime.Serialization.DataContract]
  public class EventSourceDTM
  {
    [System.Runtime.Serialization.DataMember(Name = "sourceType")]
    public string SourceType { get; set; }

    [System.Runtime.Serialization.DataMember(Name = "sourceName")]
    public string SourceName { get; set; }

    public EventSourceDTM()
    {
      this.SourceType = "";
      this.SourceName = "";
    }

    /// <summary>
    /// Unlike the parameterless constructor, this one derives SourceType from the enum rather than
    /// leaving it empty.
    /// </summary>
    public EventSourceDTM(InputOriginSourceType type, string sourceName)
    {
      this.SourceType = InputOriginSourceToTeamServer(type);

      // A null name is stored as "", so serialized output carries an empty string instead of null.
      if (sourceName != null)
      {
        this.SourceName = sourceName;
      }
      else
      {
        this.SourceName = "";
      }
    }

    // Note that LDAP_ENCODED has no InputOriginSourceType that canturnintoit
    public static string InputOriginSourceToTeamServer(InputOriginSourceType type)
    {
      // Each listed member maps to a string identical to its own name, for example QUERYSTRING
      // gives "QUERYSTRING". Any value not listed here, such as an undeclared integer cast to the
      // enum, falls to default and yields "".
      switch (type)
      {
        case InputOriginSourceType.UNKNOWN: return "UNKNOWN";
        case InputOriginSourceType.BODY: return "BODY";
        case InputOriginSourceType.COOKIE: return "COOKIE";
        case InputOriginSourceType.COOKIE_KEY: return "COOKIE_KEY";
        case InputOriginSourceType.HEADER: return "HEADER";
        case InputOriginSourceType.HEADER_KEY: return "HEADER_KEY";
        case InputOriginSourceType.PARAMETER: return "PARAMETER";
        case InputOriginSourceType.PARAMETER_KEY: return "PARAMETER_KEY";
        case InputOriginSourceType.SERVER_VARIABLE: return "SERVER_VARIABLE";
        case InputOriginSourceType.TAINTED_DATABASE: return "TAINTED_DATABASE";
        case InputOriginSourceType.URI: return "URI";
        case InputOriginSourceType.WEBSOCKET: return "WEBSOCKET";
        case InputOriginSourceType.OTHER: return "OTHER";
        case InputOriginSourceType.QUERYSTRING: return "QUERYSTRING";
        default: return "";
      }
    }
  }
}
