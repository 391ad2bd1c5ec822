using System.ComponentModel;
using Telrario.Common.SensorsMessages;
using Telrario.RemoteServices.DataContracts;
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

        [Fact]
        public void TrayApplicationStatusChangeReachesWhatIsBoundToStatus()
        {
            var application = new TrayApplication { Status = ApplicationStatus.Found };
            var changed = 0;
            TypeDescriptor.GetProperties(application)[nameof(TrayApplication.Status)].AddValueChanged(application, (sender, e) => changed++);

            application.Status = ApplicationStatus.Archived;

            Assert.Equal(1, changed);
        }
    }
}
