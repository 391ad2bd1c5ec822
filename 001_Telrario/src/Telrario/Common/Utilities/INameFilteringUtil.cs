/*
 * Checks one name and reports passed, denylisted or not in the allowlist.
 */
namespace Telrario.Common.Utilities
{
    public interface INameFilteringUtil
    {
        NameFilteringResult CheckName(string name);
    }
}
