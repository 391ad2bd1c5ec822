namespace RestEase
{
    /// <summary>
    /// Class defining a builder for a query string.
    /// </summary>
    public abstract class QueryStringBuilder
    {
        /// <summary>
        /// Builds a query string which will be used for the request URL.
        /// The query string can be empty, and can also include or omit the initial "?", as needed.
        /// If null is returned, it will have the same behaviour as the empty string.
        /// </summary>
        /// <param name="info">Information available when the query string is being built.</param>
        /// <returns>The query string.</returns>
        public abstract string Build(QueryStringBuilderInfo info);
    }
}
