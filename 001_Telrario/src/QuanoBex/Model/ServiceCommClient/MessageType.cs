/*
 * Unknown is 0, and the other three continue from 200, so they are 200, 201 and 202.
 */
namespace QuanoBex.Model.ServiceCommClient
{
    public enum MessageType
    {
        Unknown,
        TrayRequestTeamServerUrl = 200,
        TrayRequestApplications,
        TrayRequestCoreMessages
    }
}
