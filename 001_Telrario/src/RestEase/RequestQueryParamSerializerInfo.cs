using System;

namespace RestEase
{
    /// <summary>
    /// Struct defining information specific to a given query parameter, when serializing it.
    /// </summary>
    public struct RequestQueryParamSerializerInfo
    {
        /// <summary>
        /// Gets the info for the request containing this query parameter.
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
        /// Initializes a new instance of the <see cref="RequestQueryParamSerializerInfo" /> struct.
        /// </summary>
        /// <param name="requestInfo">Sets <see cref="RequestInfo" />.</param>
        /// <param name="format">Sets <see cref="Format" />.</param>
        /// <param name="formatProvider">Sets <see cref="FormatProvider" />.</param>
        public RequestQueryParamSerializerInfo(IRequestInfo requestInfo, string format, IFormatProvider formatProvider)
        {
            // Same shape as the path-parameter info but a separate type. A default instance leaves
            // RequestInfo, Format and FormatProvider all null.
            this.RequestInfo = requestInfo;
            this.Format = format;
            this.FormatProvider = formatProvider;
        }
    }
}
