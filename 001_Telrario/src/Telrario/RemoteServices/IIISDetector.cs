namespace Telrario.RemoteServices
{
    /// <summary>
    /// Abstracts detection of full IIS, so callers do not probe the machine directly.
    /// </summary>
    public interface IIISDetector
	{
		/// <summary>
		/// Determines whether the standard install of the Internet Information
		/// Service (IIS) is installed on the machine.
		/// </summary>
		/// <returns>
		///		Returns true if the standard install of IIS is found on the
		///		machine; otherwise false.
		/// </returns>
		bool IsIISPresent();

		/// <summary>
		/// Gets the major version of the Internet Information Service (IIS)
		/// installed on the machine, returning 0 if IIS isn't installed.
		/// </summary>
		/// <returns>
		///		Returns the major version of IIS installed on the machine;
		///		if IIS isn't installed, returns 0.
		/// </returns>
		int GetMajorVersion();

		/// <summary>
		/// Gets the full version string of the Internet Information Service (IIS)
		/// installed on the machine. String has the format &lt;major&gt;.&lt;minor&gt;.&lt;build&gt;.&lt;revision&gt;.
		/// </summary>
		/// <returns>
		///		Returns the four-part version of IIS installed on the machine
		///		as a string with the following format: &lt;major&gt;.&lt;minor&gt;.&lt;build&gt;.&lt;revision&gt;.
		///		Returns null if IIS isn't installed.
		/// </returns>
		string GetIISVersion();
	}
}
