using System;
using System.Net.Http;

namespace RestEase
{
    /// <summary>
    /// Class defining a serializer for body parameters.
    /// </summary>
    public abstract class RequestBodySerializer : IRequestBodySerializer
    {
        /// <summary>
        /// Satisfies the older single-argument interface member. It throws if reached, so all
        /// serialization must go through the two-argument overload.
        /// </summary>
        [Obsolete("Override SerializeBody<T>(T body, RequestBodySerializerInfo info) instead", error: true)]
        HttpContent IRequestBodySerializer.SerializeBody<T>(T body)
        {
            throw new InvalidOperationException("This should never be called");
        }

        /// <summary>
        /// Serializes an object of any given type into an implementation of <see cref="HttpContent" />.
        /// </summary>
        /// <typeparam name="T">The type of the body to serialize.</typeparam>
        /// <param name="body">The value to serialize. This will be null if no value was given for this parameter.</param>
        /// <param name="info">Information available when serializing the body.</param>
        /// <returns>The body content.</returns>
        public virtual HttpContent SerializeBody<T>(T body, RequestBodySerializerInfo info)
        {
            // The base gives no serialization, so every subclass must override this. The message
            // names the concrete type to make the missing override easy to find.
            throw new NotImplementedException($"You must override and implement {nameof(SerializeBody)}<T>(T body, {nameof(RequestBodySerializerInfo)} info) in {this.GetType().Name}");
        }
    }
}
