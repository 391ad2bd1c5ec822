/*
 * Lists the files in the configured log directory and keeps those whose names match either of two
 * patterns. It orders them newest first by creation date and deletes all but a given number of the
 * newest. GetFileRecords reads each candidate's path, name and creation date through the file
 * wrapper, and DeleteOldLogs filters, counts and removes them. Errors while listing or reading a
 * file are swallowed, and each failed delete is logged at trace level without stopping the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Telrario.AgentServices.Jobs;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.AgentServices.Logs
{
    // consumed in ServiceLogCleanupJob
    public class LogMaintenanceUtil
    {
        private const string LogFileDirectoryFilter = "DotnetAgentSvc*.log";
        private const string LogFileRegexPattern = @"^DotnetAgentSvc_(.+)_?(\w*)_?\d{4}_\d{2}_\d{2}_\d{9}_\d{5}.log$";
        /// <summary>
        /// Same shape as the pattern above, except that the first numeric group may hold one or
        /// more digits instead of exactly four; a name matching either pattern can be deleted.
        /// </summary>
        private const string LogFileWithPidRegexPatten = @"^DotnetAgentSvc_(.+)_?(\w*)_?\d{1,}_\d{2}_\d{2}_\d{9}_\d{5}.log$";

        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(LogMaintenanceUtil));

        private readonly IFileWrap _fileWrap;
        private readonly ITelrarioDirectoryProvider _telrarioDirectoryProvider;

        public LogMaintenanceUtil(
            IFileWrap fileWrap,
            ITelrarioDirectoryProvider telrarioDirectoryProvider)
        {
            _fileWrap = fileWrap;
            _telrarioDirectoryProvider = telrarioDirectoryProvider;
        }

        /// <summary>
        /// Returns an empty list if listing the directory throws, and leaves out any file whose
        /// name or creation date can't be read, so such files are never deleted.
        /// </summary>
        private List<FileRecord> GetFileRecords(string directory)
        {
            var fileRecords = new List<FileRecord>();

            try
            {
                var files = _fileWrap.GetFiles(directory, LogFileDirectoryFilter);
                for (int i = 0; i < files.Length; i++)
                {
                    var file = files[i];

                    try
                    {
                        fileRecords.Add(new FileRecord(file, _fileWrap.GetFilename(file), _fileWrap.GetFileCreationDate(file)));
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }

            return fileRecords;
        }

        public record FileRecord(string FilePath, string FileName, DateTime CreationDate);

        public void DeleteOldLogs(int numLogsToKeep)
        {
            var directory = _telrarioDirectoryProvider.LogDirectory;
            // Example: with numLogsToKeep 5 and eight matching files, the five newest by creation
            // date are skipped and the three oldest are deleted; files whose names match neither
            // pattern don't count toward the five.
            var fileRecords = GetFileRecords(directory);
            // sort the files from newest to oldest
            // skip the first number we want to save
            var filesToDelete = fileRecords.OrderByDescending(file => file.CreationDate)
                .Where(file => Regex.IsMatch(file.FileName, LogFileRegexPattern) || Regex.IsMatch(file.FileName, LogFileWithPidRegexPatten)).Skip(numLogsToKeep).ToList();

            if (filesToDelete.Count > 0)
            {
                Logger.Trace(() => $"Log cleanup: {filesToDelete.Count} logs will be removed");
            }
            else
            {
                Logger.Trace(() => $"Log cleanup: No files to remove");
            }

            foreach (var file in filesToDelete)
            {
                try
                {
                    // delete the file
                    _fileWrap.Delete(file.FilePath);
                    Logger.Debug(() => $"Log cleanup: removed: {file.FilePath}");
                }
                catch (Exception e)
                {
                    Logger.Trace(e);
                }
            }
        }
    }
}
