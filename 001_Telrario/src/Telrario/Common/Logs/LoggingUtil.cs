using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Telrario.Common.Logs
{
    /// <summary>
    /// Functions for creating logs file names.
    /// </summary>
    public class LoggingUtil : ILoggingUtil
    {
        // for catching a suffix like -1-129873954422076910
        private static readonly Regex _aspnetRegex = new Regex("-[0-9]{1,4}-[0-9]{18}", RegexOptions.Compiled);

        private readonly IEventLogger _eventLogger;

        public LoggingUtil(IEventLogger eventLogger)
        {
            _eventLogger = eventLogger;
        }

        /// <summary>
        /// Removes underscores and invalid file name characters from a name.
        /// </summary>
        public static string GetCleanName(string initialName)
        {
            string initialLogName = initialName;

            //
            // (SJC-1256) - underscores in the log name break IIS FTP
            //
            initialLogName = initialLogName.Replace("_", string.Empty);

            char[] nameChars = Path.GetInvalidFileNameChars();

            //
            // (SJC-1010) - replace invalid file system characters with nothing
            //
            for (int i = 0; i < nameChars.Length; i++)
            {
                char invalidChar = nameChars[i];

                if (initialLogName.Contains(invalidChar.ToString()))
                {
                    initialLogName = initialLogName.Replace(invalidChar.ToString(), string.Empty);
                }
            }

            return initialLogName;
        }

        /// <summary>
        /// Gets a typically unique application name without the repeated-integer identifier and clean of bad characters.
        /// </summary>
        public string GetAspNetName()
        {
            var result = "";

            // Only ArgumentException is caught; the name then stays empty and an empty cleaned
            // name is returned.
            try
            {
                result = AppDomain.CurrentDomain.FriendlyName;

                result = ExtractShortAppDomainName(result);
            }
            catch (ArgumentException e)
            {
                _eventLogger.LogEvent(TelrarioLogLevel.Warning, "Error getting Asp.NET Log Name - " + e?.ToString());
            }

            return GetCleanName(result);
        }

        /// <summary>
        /// Extracts the 'short' version of a .frindlyName, which is the last segment of the path
        /// with integers removed
        ///
        /// A domains .friendlyname, which is exposed to use this way: AppDomain.CurrentDomain.FriendlyName
        /// may take various formats depending on the type of application and the path to it
        ///
        /// Here is what the friendlyName looks like in various situations:
        ///   ASP.NET apps:           /lm/w3svc/2/root/ExampleApp1
        ///   ASP.NET Core apps:      /LM/W3SVC/2/ROOT/ExampleApp1  (? - this is untested)
        ///   Integrated IIS apps:    /LM/W3SVC/1/ROOT/index.htm-1-129873954422076910
        ///   IIS app in sub-folder:  /LM/W3SVC/4/ROOT/Carpet/index.htm-1-129873955836490597
        ///   IIS app in sub-app:     /LM/W3SVC/2/ROOT/media/loadtest/index.htm-1-129873956476660053
        ///
        /// Here are the 'short' names:
        ///    ASP.NET apps                  ->   ExampleApp1
        ///    ASP.NET Core apps             ->   ExampleApp1      (not sure of this)
        ///    Integrated IIS apps           ->   index.htm
        ///    IIS app in sub-folder         ->   index.htm
        ///    IIS app in sub-app            ->   index.htm
        ///
        /// A name that ends with a slash keeps its whole path.
        /// </summary>
        /// <param name="appDomainName">typically AppDomain.CurrentDomain.FriendlyName</param>
        public static string ExtractShortAppDomainName(string appDomainName)
        {
            // Names without a slash skip trimming and only go through the suffix regex.
            if (appDomainName.Contains("/"))
            {
                //
                // Keep only the last path segment unless the name ends with a slash.
                //
                if (!appDomainName.EndsWith("/", StringComparison.Ordinal))
                {
                    // "/LM/W3SVC/4/ROOT/Carpet/index.htm-1-129873955836490597" becomes
                    // "index.htm-1-129873955836490597" here, and the regex then leaves
                    // "index.htm".
                    appDomainName = appDomainName.Substring(appDomainName.LastIndexOf('/') + 1);
                }
            }

            // The pattern is unanchored, so a match anywhere in the name is removed, not only at
            // the end.
            return _aspnetRegex.Replace(appDomainName, string.Empty);
        }
    }
}
