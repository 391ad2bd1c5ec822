namespace Telrario.Common.SensorsMessages
{
    /// <summary>
    /// The 4-byte type header of a message on the sensor named pipe. Values outside the enum are
    /// read as Unknown.
    /// </summary>
    public enum PipeMessageType
    {
        Unknown = 0,
        ProfilerApiStatus = 1,
        TrayUpdate = 2,
        RequestChildDirectories = 3,
        FoundJavaAppChildGetAll = 4
    }
}
