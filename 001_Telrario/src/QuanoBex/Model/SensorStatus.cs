/*
 * Four sensor run states with values 0 to 3; Stopped is the zero default.
 */
namespace QuanoBex.Model
{
    public enum SensorStatus
    {
	  Stopped,
	  Running,
	  Starting,
	  Stopping
    }
}
