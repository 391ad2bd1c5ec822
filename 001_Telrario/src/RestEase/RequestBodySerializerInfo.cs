using System;

namespace RestEase
{
    /// <summary>
    /// Struct containing information available when serializing a request body.
    /// </summary>
    public struct RequestBodySerializerInfo
    {
        /// <summary>
        /// Gets the info for the request whose body is being serialized.
        /// </summary>
        public IRequestInfo RequestInfo { get; }

        /// <summary>
        /// Gets the format provider to use when serializing.
        /// </summary>
        public IFormatProvider FormatProvider { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestBodySerializerInfo" /> struct.
        /// </summary>
        /// <param name="requestInfo">Sets <see cref="RequestInfo" />.</param>
        /// <param name="formatProvider">Sets <see cref="FormatProvider" />.</param>
        public RequestBodySerializerInfo(IRequestInfo requestInfo, IFormatProvider formatProvider)
        {
            // Both values are stored without checks. default(RequestBodySerializerInfo) leaves
            // both null, so readers must not assume either is set.
            this.RequestInfo = requestInfo;
            this.FormatProvider = formatProvider;
        }
    }
}
