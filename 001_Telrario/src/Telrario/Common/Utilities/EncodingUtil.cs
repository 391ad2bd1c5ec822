using System;
using System.Text;
using Telrario.Common.Logs;
using NLog;

namespace Telrario.Common.Utilities
{
    /// <summary>
    /// Utility class for common encoding and decoding actions, including usage of Base64.
    /// </summary>
    public static class EncodingUtil
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger("EncodingUtil");

        private const string CHARSET = "charset=";

        /// <summary>
        /// Encodes the data based off the contentType with a default index/length of the total data.
        /// </summary>
        public static string GetStringFromDataUsingEncoderForContentType(byte[] data, string contentTypeHeader)
        {
            // data must be non-null here, since its Length is read before the overload's null
            // check.
            return GetStringFromDataUsingEncoderForContentType(data, contentTypeHeader, 0, data.Length);
        }

        /// <summary>
        /// Encodes the data within the range of the index/length, based off the contentType.
        /// </summary>
        public static string GetStringFromDataUsingEncoderForContentType(byte[] data, string contentTypeHeader, int index, int count)
        {
            string decodedValue = string.Empty;
            // Null or empty data returns an empty string without resolving any encoding.
            if (data != null && data.Length > 0)
            {
                // A missing or unknown charset falls back to UTF-8.
                Encoding encoding = GetEncodingFromCharset(GetCharacterSetFromContentTypeHeader(contentTypeHeader));
                try
                {
                    decodedValue = encoding.GetString(data, index, count);
                }
                catch (DecoderFallbackException exp)
                {
                    // Decoding failures are logged and an empty string is returned, not thrown.
                    Logger.Error(exp, "Error while decoding data with contentType:'{0}'.", contentTypeHeader);
                }
                catch (ArgumentException exp)
                {
                    // This also covers index or count falling outside data.
                    Logger.Error(exp, "Error while decoding data with contentType:'{0}'.", contentTypeHeader);
                }
            }
            return decodedValue;
        }

        /// <summary>
        /// Parses the contentType for the encoding character set.
        /// </summary>
        public static string GetCharacterSetFromContentTypeHeader(string contentType)
        {
            if (!string.IsNullOrEmpty(contentType))
            {
                // Any header ending in "utf-8", in any case, returns the normalized name even
                // without "charset=".
                if (contentType.EndsWith("utf-8", StringComparison.OrdinalIgnoreCase))
                {
                    return "utf-8";
                }

                string characterSet = string.Empty;
                // The match is ordinal and case-sensitive, and the value is neither trimmed nor
                // unquoted. "text/html; charset=ISO-8859-1; x" gives "ISO-8859-1".
                int startIndex = contentType.IndexOf(CHARSET, StringComparison.Ordinal);
                if (startIndex >= 0)
                {
                    startIndex += CHARSET.Length;
                    int endIndex = contentType.IndexOf(';', startIndex);
                    endIndex = endIndex >= 0 ? endIndex : contentType.Length;
                    characterSet = contentType.Substring(startIndex, endIndex - startIndex);
                }
                return characterSet;
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns appropriate encoding from name. Note that "utf-8" is expected if not found or null.
        /// </summary>
        public static Encoding GetEncodingFromCharset(string charset)
        {
            // Only the exact lowercase "utf-8" skips the lookup; "UTF-8" goes through GetEncoding.
            if (!string.IsNullOrEmpty(charset) && charset != "utf-8")
            {
                try
                {
                    return Encoding.GetEncoding(charset);
                }
                catch (ArgumentException ae)
                {
                    // Unknown names are logged only at trace level before falling back to UTF-8.
                    Logger.Trace(() => "Unrecognized Encoding: " + charset + " Error: " + ae.Message);
                }
            }
            return Encoding.UTF8;
        }

        /// <summary>
        /// Base64 encodes desired content. May return an empty string.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            // A null plainText throws; an empty one gives an empty string.
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
        }

        /// <summary>
        /// Base64 decodes desired content.
        /// </summary>
        public static string Base64Decode(string encodedText)
        {
            // Invalid Base64 throws FormatException. The bytes are read as UTF-8 to mirror
            // Base64Encode.
            var encodedTextBytes = Convert.FromBase64String(encodedText);
            return Encoding.UTF8.GetString(encodedTextBytes);
        }
    }
}
