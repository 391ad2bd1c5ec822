/*
 * Turns a query parameter into name/value pairs whose values are Json.NET text made with
 * JsonSerializerSettings. A single value gives one pair, and a collection gives one pair per
 * non-null element, all under the same name.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace RestEase
{
    /// <summary>
    /// Class defining an implementation of <see cref="RequestQueryParamSerializer" /> which serializes query parameters as JSON using Json.NET.
    /// </summary>
    public class JsonRequestQueryParamSerializer : RequestQueryParamSerializer
    {
        /// <summary>
        /// Gets or sets the serializer settings.
        /// </summary>
        public JsonSerializerSettings JsonSerializerSettings { get; set; }

        /// <inheritdoc />
        public override IEnumerable<KeyValuePair<string, string>> SerializeQueryParam<T>(
            string name,
            T value,
            RequestQueryParamSerializerInfo info)
        {
            // Both methods are iterators, so this null check and the serializing run only when the
            // caller enumerates the result; a null value yields no pair at all.
            if (value is null)
                yield break;

            var serialized = JsonConvert.SerializeObject(value, this.JsonSerializerSettings);
            yield return new KeyValuePair<string, string>(name, serialized);
        }

        /// <inheritdoc />
        public override IEnumerable<KeyValuePair<string, string>> SerializeQueryCollectionParam<T>(
            string name,
            IEnumerable<T> values,
            RequestQueryParamSerializerInfo info)
        {
            if (values is null)
                yield break;

            foreach (var value in values)
            {
                // Null elements are skipped, so values [1, null, 2] under name "ids" yield
                // ("ids","1") and ("ids","2"), repeating the name for each element.
                if (value is null)
                    continue;

                var serialized = JsonConvert.SerializeObject(value, this.JsonSerializerSettings);
                yield return new KeyValuePair<string, string>(name, serialized);
            }
        }
    }
}
