namespace Telrario.Common.SensorsMessages
{
    /// <summary>
    /// Marks a message that the sensors send to the agent service.
    /// </summary>
    public interface ISensorMessage
    {
    }
}
