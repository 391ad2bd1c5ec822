/*
 * Writes one line of text; ConsoleWrap sends it to System.Console.
 */
namespace Telrario.Common.Wrappers
{
    public interface IConsoleWrap
    {
        void WriteLine(string value);
    }
}
