using System;

namespace RestEase
{
    /// <summary>
    /// Struct defining information specific to a given path parameter when serializing it.
    /// </summary>
    public struct RequestPathParamSerializerInfo
    {
        /// <summary>
        /// Gets the info for the request containing this path parameter.
        /// </summary>
        public IRequestInfo RequestInfo { get; }

        /// <summary>
        /// Gets the format specifier provided by the user. This will only be non-null if the type is <see cref="IFormattable" />.
        /// </summary>
        public string Format { get; }

        /// <summary>
        /// Gets the format provider to use when serializing.
        /// </summary>
        public IFormatProvider FormatProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestPathParamSerializerInfo" /> struct.
        /// </summary>
        /// <param name="requestInfo">Sets <see cref="RequestInfo" />.</param>
        /// <param name="format">Sets <see cref="Format" />.</param>
        /// <param name="formatProvider">Sets <see cref="FormatProvider" />.</param>
        public RequestPathParamSerializerInfo(IRequestInfo requestInfo, string format, IFormatProvider formatProvider)
        {
            // Stored as given with no validation. Format and FormatProvider may be null, and a
            // default instance of this struct has all three null.
            this.RequestInfo = requestInfo;
            this.Format = format;
            this.FormatProvider = formatProvider;
        }
    }
}
