/*
 * Contract for JSON serialization that appends to a caller's StringBuilder and returns a bool
 * reporting the outcome.
 */
namespace NLog
{
    using System.Text;

    public interface IJsonConverter
    {
        bool SerializeObject(object value, StringBuilder builder);
    }
}
