using System.Collections.Generic;

namespace Telrario.Common.SensorsMessages
{
    /// <summary>
    /// Represents a list of directories contained under a specific directory.
    /// </summary>
    public class ChildDirectoryList
    {
        /// <summary>
        /// Whether the TrayAgent directory request succeeded.
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// List of server directories.
        /// </summary>
        public List<string> Directories { get; set; }
    }
}
