using Telrario.RemoteServices.DataContracts.Messages;
using Xunit;

namespace Telrario.Tests
{
    public class RemoteServicesTests
    {
        [Theory]
        [InlineData(CoreErrorType.HTTP_Unauthorized, true)]
        [InlineData(CoreErrorType.HTTP_Other, true)]
        [InlineData(CoreErrorType.HTTP_Heartbeat, true)]
        [InlineData(CoreErrorType.AgentDisabled, false)]
        [InlineData(CoreErrorType.None, false)]
        public void CoreErrorCountsOnlyTheHttpTypesAsHttpErrors(CoreErrorType type, bool expected)
        {
            Assert.Equal(expected, new CoreError("message", type).IsHttpError());
        }
    }
}
