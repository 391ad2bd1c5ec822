/*
 * Forwards WriteLine to System.Console so callers can depend on IConsoleWrap instead.
 */
namespace Telrario.Common.Wrappers
{
    using System;

    public class ConsoleWrap : IConsoleWrap
    {
        public void WriteLine(string value) => Console.WriteLine(value);
    }
}
