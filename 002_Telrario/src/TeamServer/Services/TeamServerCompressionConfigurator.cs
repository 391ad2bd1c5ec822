namespace Telrario.TeamServer.Services
{
    /// <inheritdoc />
    public class TeamServerCompressionConfigurator : ITeamServerCompressionConfigurator
    {
        /// <inheritdoc />
        public bool UseCompression { get; set; } = true;
    }
}
