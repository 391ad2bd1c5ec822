/*
 * Contract with a single string-returning method; implementations define the value it returns.
 */
namespace Telrario.Common.Logs
{
    public interface ILoggingUtil
    {
        string GetAspNetName();
    }
}
