namespace Telrario.Common.Processing
{
    /// <summary>
    /// A processing server that is run by <see cref="Instances"/> workers at once.
    /// </summary>
    public interface IMultiplexingProcessingServer : IProcessingServer
    {
        int Instances { get; }
    }
}
