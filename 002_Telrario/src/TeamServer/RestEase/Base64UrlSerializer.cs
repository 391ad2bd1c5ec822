/*
 * Serializes RestEase path parameters: strings become URL-safe Base64 of their UTF-8 bytes, and
 * any other value uses its ToString form.
 */
namespace Telrario.TeamServer.RestEase
{
    using global::RestEase;
    using System;
    using System.Text;

    public class Base64UrlSerializer: RequestPathParamSerializer
    {
        private static readonly char[] EqualsSignChar = { '=' };

        public override string SerializePathParam<T>(T value, RequestPathParamSerializerInfo info) =>
            value switch
            {
                string s => EncodeUrlValue(s),
                _ => value.ToString()
            };

        /// <summary>
        /// For example, "hi?" encodes to "aGk/", which has no padding to trim, and the slash is
        /// then replaced to give "aGk_".
        /// </summary>
        private static string EncodeUrlValue(string value) => 
            Convert.ToBase64String(Encoding.UTF8.GetBytes(value))
            .TrimEnd(EqualsSignChar)
            .Replace('+', '-')
            .Replace('/', '_');
    }
}
