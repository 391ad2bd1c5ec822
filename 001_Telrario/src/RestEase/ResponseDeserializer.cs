using System;
using System.Net.Http;

namespace RestEase
{
    /// <summary>
    /// Class defining a deserializer for response parameters.
    /// </summary>
    public abstract class ResponseDeserializer : IResponseDeserializer
    {
        /// <summary>
        /// Satisfies the older two-argument interface member. It throws if reached, so
        /// deserialization must go through the overload that takes ResponseDeserializerInfo.
        /// </summary>
        [Obsolete("Override Deserialize<T>(string content, HttpResponseMessage response, ResponseDeserializerInfo info) instead", error: true)]
        T IResponseDeserializer.Deserialize<T>(string content, HttpResponseMessage response)
        {
            throw new InvalidOperationException("This should never be called");
        }


        /// <summary>
        /// Deserializes the response content into an object of a given type.
        /// </summary>
        /// <typeparam name="T">The type of the value to deserialize.</typeparam>
        /// <param name="content">The content of the response.</param>
        /// <param name="response">The response being deserialized.</param>
        /// <param name="info">Information available during the deserialization.</param>
        /// <returns>The deserialized value.</returns>
        public virtual T Deserialize<T>(string content, HttpResponseMessage response, ResponseDeserializerInfo info)
        {
            // nameof(T) yields the literal "T", so the message reads "T Deserialize<T>(...)"
            // whatever type was requested. Every subclass must override this.
            throw new NotImplementedException($"You must override and implement {nameof(T)} Deserialize<T>(string content, {nameof(HttpResponseMessage)} response, {nameof(ResponseDeserializerInfo)} info) in {this.GetType().Name}");
        }
    }
}
