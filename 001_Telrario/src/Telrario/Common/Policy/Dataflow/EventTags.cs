/*
 * Defines the string tags that name dataflow properties and turns a comma-separated XML attribute
 * into an array of them. CreateTagListFromXml splits the attribute and passes each piece through
 * GetEventTag. GetEventTag matches known tags exactly and case-sensitively and logs a warning for
 * any other text, but still returns it, so unknown pieces stay in the result. A missing attributes
 * collection or attribute gives an empty array.
 */
using System.Collections.Generic;
using System.Xml;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.Common.Policy.Dataflow
{
    public static class EventTags
    {
        public const string Xss = "CROSS_SITE";
        public const string LimitedChars = "LIMITED_CHARS";
        public const string HtmlEncoded = "HTML_ENCODED";
        public const string XmlEncoded = "XML_ENCODED";
        public const string Untrusted = "UNTRUSTED";
        public const string UrlEncoded = "URL_ENCODED";
        public const string JavascriptEncoded = "JAVASCRIPT_ENCODED";
        public const string CustomEncoded = "custom-encoded";
        public const string CustomValidated = "custom-validated";
        public const string LdapDnEncoded = "LDAP_DN_ENCODED";
        public const string LdapFilterEncoded = "LDAP_FILTER_ENCODED";
        public const string OutputStream = "OUTPUT_STREAM";
        public const string NoControlChars = "NO_CONTROL_CHARS";
        public const string SqlEncoded = "SQL_ENCODED";
        public const string SafeRedirect = "SAFE_REDIRECT";
        public const string NoNewLines = "NO_NEWLINES";
        public const string Sourcing = "SOURCING";
        public const string PotentialValidated = "POTENTIAL_VALIDATED";
        public const string PotentialSanitized = "POTENTIAL_SANITIZED";

        private static readonly ILogger Logger = NLogManager.CreateLogger("EventTags");
        /// <summary>
        /// Kept as one static array, reused by every Split call.
        /// </summary>
        private static readonly char[] CommaSeparator = { ',' };

        /// <summary>
        /// takes the object info details from a defend rule XNode and parses them from a comma-separated string
        /// to an array of tag strings, which the .NET Agent uses to manage dataflow
        /// </summary>
        /// <param name="node">the xml node to parse a list of object information out of</param>
        /// <param name="attrName">the xml attribute name containing the object information</param>
        /// <returns>the resulting string array</returns>
        public static string[] CreateTagListFromXml(XmlNode node, string attrName)
        {
            var attributes = node.Attributes;
            // XmlNode.Attributes is null for node kinds that carry no attributes, such as text
            // nodes. That case gives an empty array, never null.
            if (attributes == null)
            {
                return new string[0];
            }

            var tagsAttribute = attributes[attrName];
            if (tagsAttribute == null)
            {
                return new string[0];
            }

            // RemoveEmptyEntries drops pieces from doubled or trailing commas, so "A,,B," gives
            // two pieces. Spaces are not trimmed, so "A, B" yields " B", which matches no constant
            // and is logged as unrecognised.
            var stringTags = tagsAttribute.Value.Split(CommaSeparator, System.StringSplitOptions.RemoveEmptyEntries);

            var tagList = new List<string>();
            // The attribute's order is kept in the returned array, and duplicates are kept too.
            for (var i = 0; i < stringTags.Length; i++)
            {
                var tagName = GetEventTag(stringTags[i]);

                if (string.IsNullOrEmpty(tagName))
                {
                    Logger.Debug($"Empty tag found for rule with XML:{node.OuterXml}");
                    continue;
                }

                tagList.Add(tagName);
            }
            // The result has one entry per non-empty piece, known or not.
            return tagList.ToArray();
        }

        /// <summary>
        /// Many Objects contain EventReasons.  This method takes the input reason string and verifies it
        /// </summary>
        /// <param name="eventTagName">reason string read from xml secscan file names</param>
        private static string GetEventTag(string eventTagName)
        {
            // Matching is exact and case-sensitive, so "html_encoded" misses HtmlEncoded.
            // UNTRUSTED, POTENTIAL_VALIDATED and POTENTIAL_SANITIZED have no case here, so they
            // reach the default branch.
            switch (eventTagName)
            {
                case SafeRedirect:
                    return SafeRedirect;
                case CustomEncoded:
                    return CustomEncoded;
                case CustomValidated:
                    return CustomValidated;
                case HtmlEncoded:
                    return HtmlEncoded;
                case JavascriptEncoded:
                    return JavascriptEncoded;
                case LdapDnEncoded:
                    return LdapDnEncoded;
                case LdapFilterEncoded:
                    return LdapFilterEncoded;
                case OutputStream:
                    return OutputStream;
                case LimitedChars:
                    return LimitedChars;
                case NoControlChars:
                    return NoControlChars;
                case NoNewLines:
                    return NoNewLines;
                case UrlEncoded:
                    return UrlEncoded;
                case XmlEncoded:
                    return XmlEncoded;
                case Xss:
                    return Xss;
                case SqlEncoded:
                    return SqlEncoded;
                case Sourcing:
                    return Sourcing;
                default:
                    // Only logs. Control falls through to the return below, so the unrecognised
                    // text is returned unchanged.
                    Logger.Warn("Unrecognized event tag [{0}]", eventTagName);
                    break;
            }

            return eventTagName;
        }
    }
}
