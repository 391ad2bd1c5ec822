/*
 * Six service states; the zero default is Unknown, and Running is 5.
 */
namespace QuanoBex.Model
{
    public enum ServiceStatus
    {
        Unknown,
        NotInstalled,
        Stopped,
        Starting,
        Stopping,
        Running
    }
}
