namespace RestEase
{
    /// <summary>
    /// Struct containing information available when deserializing a response.
    /// </summary>
    public struct ResponseDeserializerInfo
    {
        /// <summary>
        /// Gets the info for the request from which this response was returned.
        /// </summary>
        public IRequestInfo RequestInfo { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ResponseDeserializerInfo" /> struct.
        /// </summary>
        /// <param name="requestInfo">Sets <see cref="RequestInfo" />.</param>
        public ResponseDeserializerInfo(IRequestInfo requestInfo)
        {
            // The only value carried. A default instance of this struct has a null RequestInfo.
            this.RequestInfo = requestInfo;
        }
    }
}
