/*
 * Loads a YAML configuration file into an in-memory dictionary of settings and answers key lookups
 * from it. Initialize asks the ConfigFileFinder for a location and parses that file once. On
 * success it publishes the cache, raises the source-changed notification and starts a file
 * watcher. The watcher's change, create and rename events go through a debounced action into
 * ReadChangedConfigFile, which retries parsing with backoff and publishes a new cache on the first
 * success. Each publish also logs parsed keys that the KeyGenerator does not list, telling
 * deprecated keys from the changed-key map apart from unknown ones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Translators;
using Telrario.Common.Configurations.Utilities;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    /// <summary>
    /// Responsible for sourcing and monitoring configured file setting values.
    /// </summary>
    public class FileConfigValueSource : ValueSource, IFileConfigValueSource
    {
        private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(FileConfigValueSource));

        private readonly ConfigFileFinder _configFileFinder;
        private readonly IFileWrap _fileWrap;
        /// <summary>
        /// A factory rather than an instance, so a watcher is created only once a file has been
        /// found and parsed.
        /// </summary>
        private readonly Func<IFileWatcherWrap> _fileWatcherWrapFactory;
        private readonly IDebounceFactory _debounceFactory;
        private readonly IYamlParser _yamlParser;
        private readonly KeyGenerator _keyGenerator;
        private readonly IChangedKeyMap _changedKeyMap;

        // Dictionary of key value ~ setting pairs parsed from config file.
        private IDictionary<string, YamlSetting> _fileCache = new Dictionary<string, YamlSetting>();

        /// <summary>
        /// The file location after it has been validated.
        /// </summary>
        public string ResolvedFileLocation { get; private set; }

        public FileConfigValueSource(
            ConfigFileFinder configFileFinder,
            IFileWrap fileWrap,
            Func<IFileWatcherWrap> fileWatcherWrapFactory,
            IDebounceFactory debounceFactory,
            YamlParser yamlParser,
            KeyGenerator keyGenerator,
            IChangedKeyMap changedKeyMap) :
            base()
        {

            _configFileFinder = configFileFinder;
            _fileWrap = fileWrap;
            _fileWatcherWrapFactory = fileWatcherWrapFactory;
            _debounceFactory = debounceFactory;
            _yamlParser = yamlParser;
            _keyGenerator = keyGenerator;
            _changedKeyMap = changedKeyMap;
        }

        /// <summary>
        /// Reads whichever dictionary reference is current. A key that is present with a null value
        /// also returns false, so callers cannot tell a null setting from a missing key.
        /// </summary>
        public bool TryGetValue(string key, [NotNullWhen(true)] out string? value)
        {
            if (_fileCache.TryGetValue(key, out var setting))
            {
                value = setting.Value;

                return value != null;
            }

            value = null;

            return false;
        }

        public override void Initialize()
        {
            // If no location is found, nothing is parsed and the cache stays empty.
            // ResolvedFileLocation is still assigned whatever the finder put in its out value.
            if (_configFileFinder.TryGetConfigFileLocation(out var fileLocation))
            {
                if (TryParseFile(fileLocation, out var keyValuePairs))
                {
                    UpdateFileCache(keyValuePairs);

                    // Watching starts only after a successful first parse. If the first parse
                    // fails, the file is not watched, so later edits to it are never read.
                    StartWatchingForChanges(fileLocation, () => ReadChangedConfigFile(fileLocation));

                    Logger.Debug($"Using yaml config file from '{fileLocation}'.");
                }
                else
                {
                    Logger.Warn(() => $"Failed to source '{fileLocation}'. File watching will be suppressed.");
                }
            }

            ResolvedFileLocation = fileLocation;
        }

        /// <summary>
        /// Attempt to open the parse the yaml config file at the specified file location.
        /// </summary>
        private bool TryParseFile(string filePath, out IDictionary<string, YamlSetting> keyValuePairs)
        {
            try
            {
                using (var fileStream = _fileWrap.OpenRead(filePath))
                {
                    // The parse result is not used. Any exception from opening or parsing the file
                    // turns into a false return.
                    keyValuePairs = _yamlParser.Parse(fileStream, out var parseResult);
                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, () => $"A handled exception occurred while reading and parsing the configuration file '{Log.Mask(filePath)}'.");
                keyValuePairs = null;
                return false;
            }
        }

        /// <summary>
        /// Update the internal cache to form and expose the new setting in a single, threadsafe atomic operation.
        /// </summary>
        private void UpdateFileCache(IDictionary<string, YamlSetting> updatedFileCache)
        {
            // Copying into a new Dictionary means the object published next is not shared with the
            // parser's result. A null input produces an empty cache, which removes every key.
            var newCache = updatedFileCache?.ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, YamlSetting>();

            // Only the reference changes, so TryGetValue sees either the old dictionary or the new
            // one as a whole.
            _fileCache = newCache;

            Logger.Trace(() => $"A total of {newCache.Count} keys were sourced from the configuration file and are now active.");

            // Listeners are notified after the new cache is in place, so any lookups they make
            // return the new values.
            OnSourceChanged();

            LogInvalidKeys(newCache);
        }

        /// <summary>
        /// Start watching the config file at the fileLocation.
        /// </summary>
        private void StartWatchingForChanges(string fileLocation, Action changeHandler)
        {
            // File events call this action instead of changeHandler directly; 2000 is the interval
            // passed to the debounce factory.
            DebounceAction fileEventThrottler = _debounceFactory.Create(changeHandler, 2000);

            var filter = Path.GetFileName(fileLocation);
            var directory = Path.GetDirectoryName(fileLocation);

            // Path.GetDirectoryName returns null for a root path. In that case no watcher is
            // created, but the loaded cache stays active.
            if (directory == null)
            {
                Logger.Warn($"Failed to start watching file '{Log.Mask(filter)}', file directory unknown.");

                return;
            }

            IFileWatcherWrap fileWatcher = _fileWatcherWrapFactory();

            fileWatcher.Filter = filter;
            fileWatcher.Path = directory;
            // Watching creation and renames as well as writes catches saves that replace the file
            // instead of writing into it.
            fileWatcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.CreationTime;
            fileWatcher.Changed += OnConfigFileChanged;
            fileWatcher.Created += OnConfigFileChanged;
            fileWatcher.Renamed += OnConfigFileChanged;
            fileWatcher.EnableRaisingEvents = true;

            Logger.Trace(() => $"Watching '{fileLocation}' for changes.");

            // One handler serves all three events. Its arguments are ignored because the file path
            // is already captured in changeHandler.
            void OnConfigFileChanged(object _, FileSystemEventArgs __) => fileEventThrottler.Invoke();
        }

        /// <summary>
        /// Attempt to read the contents of the modified config file and update
        /// the configured file setting values.
        /// </summary>
        private void ReadChangedConfigFile(string fileLocation)
        {
            Logger.Trace(() => $"A change to '{fileLocation}' was detected, waiting for the dust to settle.");

            // Parsing can fail while another process is still writing the file. Each value from
            // NextRetry gives one more parse attempt, followed by a sleep of that delay.
            var strategy = new ExponentialBackoffRetryStrategy(retryAttempts: 5, initialDelayMilliseconds: 500, backoffFactor: 1000, randomDelayMaximumMilliseconds: 10000);

            foreach (var delay in strategy.NextRetry())
            {
                if (TryParseFile(fileLocation, out IDictionary<string, YamlSetting> keyValuePairs))
                {
                    UpdateFileCache(keyValuePairs);
                    return;
                }

                // Blocks the thread that runs the debounced action for the length of the delay.
                Thread.Sleep(delay);
            }

            // Reached only when every attempt has failed. The previous cache stays active until a
            // later change is parsed successfully.
            Logger.Warn(() => $"Failed to read '{fileLocation}' after multiple attempts. Waiting until the next change to attempt parsing the file again.");
        }

        private void LogInvalidKeys(Dictionary<string, YamlSetting> newCache)
        {
            // Both sets are rebuilt on each call so that the membership tests in the loop are hash
            // lookups.
            var validKeys = new HashSet<string>(_keyGenerator.Keys());
            var validParentNodes = new HashSet<string>(_keyGenerator.ParentNodes());

            var invalidKeyList = newCache.Keys.Where(key => !validKeys.Contains(key));

            foreach (var key in invalidKeyList)
            {
                // newKey receives the key that replaces the deprecated one and is used in the
                // warning below.
                if (!_changedKeyMap.TryGetCurrentKey(key, out var newKey))
                {
                    var setting = newCache[key];

                    // A key missing from the valid keys is still skipped silently when its
                    // setting's Key names a parent node.
                    if (validParentNodes.Contains(setting.Key))
                    {
                        continue;
                    }

                    Logger.Warn(() => $"An unknown or unsupported key '{key}' was parsed (line:{setting.Line}, col:{setting.KeyColumn}, value:'{setting.Value ?? "<null>"}'), and will be ignored.");

                    continue;
                }

                // Reached only for keys the changed-key map recognises. The setting stays in the
                // cache under the old key, and the warning names its replacement.
                var setting2 = newCache[key];

                Logger.Warn(() => $"A deprecated key '{key}' was parsed (line:{setting2.Line}, col:{setting2.KeyColumn}). Please use '{newKey}' instead.");
            }
        }
    }
}
