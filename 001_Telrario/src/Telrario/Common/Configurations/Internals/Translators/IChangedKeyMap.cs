namespace Telrario.Common.Configurations.Internals.Translators
{
    /// <summary>
    /// Keys that were renamed: the current name and the deprecated one.
    /// </summary>
    public interface IChangedKeyMap
    {
        /// <summary>
        /// Given a current key, gives the deprecated name it was moved from.
        /// </summary>
        bool TryGetMovedKey(string currentKey, out string oldKey);

        /// <summary>
        /// Given a deprecated key, gives the current name that replaces it.
        /// </summary>
        bool TryGetCurrentKey(string oldKey, out string currentKey);
    }
}
