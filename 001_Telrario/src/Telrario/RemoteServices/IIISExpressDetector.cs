namespace Telrario.RemoteServices
{
    /// <summary>
    /// Abstracts IIS Express checks. The config file check depends on the current user.
    /// </summary>
    public interface IIISExpressDetector
	{
		/// <summary>
		/// Determines whether IIS Express is installed on a machine.
		/// </summary>
		/// <returns>
		///   Returns true if IIS Express is installed; otherwise, false.
		/// </returns>
		bool IsIISExpressInstalled();

		/// <summary>
		/// Determines whether the config file for the user's IIS Express instance
		/// exists.
		/// </summary>
		/// <returns>
		///		Returns true if IIS Express is installed and the user's IIS
		///		Express config file exists; otherwise false.
		/// </returns>
		bool DoesUserIISExpressConfigFileExist();
	}
}
