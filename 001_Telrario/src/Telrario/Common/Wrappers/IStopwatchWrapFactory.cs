/*
 * Factory whose single method returns a new IStopwatchWrap.
 */
namespace Telrario.Common.Wrappers
{
    public interface IStopwatchWrapFactory
    {
        IStopwatchWrap StartNew();
    }
}
