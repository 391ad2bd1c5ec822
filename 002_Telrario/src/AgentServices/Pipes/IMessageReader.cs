using System.IO;
using System.Threading.Tasks;
using Telrario.Common.SensorsMessages;

namespace Telrario.AgentServices.Pipes
{
    public interface IMessageReader
    {
        Task<PipeMessageType> ReadType(Stream stream);
        Task<byte[]> ReadBody(Stream stream);
    }
}
