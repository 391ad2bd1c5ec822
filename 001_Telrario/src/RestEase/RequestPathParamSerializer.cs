namespace RestEase
{
    /// <summary>
    /// Class defining a serializer for path parameters.
    /// </summary>
    public abstract class RequestPathParamSerializer
    {
        /// <summary>
        /// Serializes an object of a given type into a string.
        /// </summary>
        /// <typeparam name="T">The type of the value to serialize.</typeparam>
        /// <param name="value">The value being serialized. This will never be null.</param>
        /// <param name="info">Information available while serializing.</param>
        /// <returns>The serialized value.</returns>
        public abstract string SerializePathParam<T>(T value, RequestPathParamSerializerInfo info);
    }
}
