using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Telrario.Common.Configurations.Internals.Helpers;
using Telrario.Common.Configurations.Internals.Models;
using Telrario.Common.Configurations.Internals.Translators;
using Telrario.Common.Configurations.Utilities;
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
	/// <summary>
	/// Exposes settings parsed from the YAML config file and re-reads the file when it changes on
	/// disk. Readers see a whole snapshot, because the cache is replaced rather than edited.
	/// </summary>
	public class FileConfigValueSource : ValueSource, IFileConfigValueSource
	{
		private static readonly ILogger Logger = NLogManager.CreateLogger("FileConfigValueSource");
		private readonly ConfigFileFinder _configFileFinder;
		private readonly IFileWrap _fileWrap;
		private readonly Func<IFileWatcherWrap> _fileWatcherWrapFactory;
		private readonly IDebounceFactory _debounceFactory;
		private readonly IYamlParser _yamlParser;
		private readonly KeyGenerator _keyGenerator;
		private readonly IChangedKeyMap _changedKeyMap;
		private IDictionary<string, YamlSetting> _fileCache = new Dictionary<string, YamlSetting>();
		public string ResolvedFileLocation { get; private set; }

		public FileConfigValueSource(
			ConfigFileFinder configFileFinder,
			IFileWrap fileWrap,
			Func<IFileWatcherWrap> fileWatcherWrapFactory,
			IDebounceFactory debounceFactory,
			YamlParser yamlParser,
			KeyGenerator keyGenerator,
			IChangedKeyMap changedKeyMap)
		{
			_configFileFinder = configFileFinder;
			_fileWrap = fileWrap;
			_fileWatcherWrapFactory = fileWatcherWrapFactory;
			_debounceFactory = debounceFactory;
			_yamlParser = yamlParser;
			_keyGenerator = keyGenerator;
			_changedKeyMap = changedKeyMap;
		}

		public bool TryGetValue(string key, [NotNullWhen(true)]out string? value)
		{
			// A key that is present but has a null value, such as a parent node with no scalar,
			// counts as not found so lower-priority sources can supply it.
			if (_fileCache.TryGetValue(key, out var setting) && setting.Value != null)
			{
				value = setting.Value;
				return true;
			}

			value = null;
			return false;
		}

		public override void Initialize()
		{
			if (_configFileFinder.TryGetConfigFileLocation(out string? fileLocation))
			{
				if (TryParseFile(fileLocation, out var keyValuePairs))
				{
					UpdateFileCache(keyValuePairs);
					StartWatchingForChanges(fileLocation, () => ReadChangedConfigFile(fileLocation));
					Logger.Debug($"Using yaml config file from '{fileLocation}'.");
				}
				else
				{
					// No watcher is started here, so a file that fails its first parse is never
					// reloaded, even after it is fixed.
					Logger.Warn(() => $"Failed to source '{fileLocation}'. File watching will be suppressed.");
				}
			}

			// Assigned even when parsing failed or no file was found, so this reports the located
			// path rather than proof the file was loaded.
			ResolvedFileLocation = fileLocation;
		}

		/// <summary>
		/// Attempt to parse the provided filePath
		/// </summary>
		/// <param name="filePath">Path locating the file to attempt to parse</param>
		/// <param name="keyValuePairs">The resulting key/values from parsing, null when unsuccessful</param>
		/// <returns>True when the file parses successfully</returns>
		private bool TryParseFile(string filePath, out IDictionary<string, YamlSetting>? keyValuePairs)
		{
			try
			{
				using var stream = _fileWrap.OpenRead(filePath);
				keyValuePairs = _yamlParser.Parse(stream, out _);
				return true;
			}
			catch (Exception e)
			{
				Logger.Warn(e, () => $"A handled exception occurred while reading and parsing the configuration file '{Log.Mask(filePath)}'.");
				keyValuePairs = null;
				return false;
			}
		}

		private void UpdateFileCache(IDictionary<string, YamlSetting>? updatedFileCache)
		{
			// Copies into a fresh dictionary and swaps the reference, so the dictionary returned
			// by the parser is never the live cache. A null input gives an empty cache, which
			// clears every file value.
			var newCache = updatedFileCache?.ToDictionary(x => x.Key, x => x.Value) ?? new Dictionary<string, YamlSetting>(0);
			_fileCache = newCache;
			Logger.Trace(() => $"A total of {newCache.Count} keys were sourced from the configuration file and are now active.");
			// Raised after the swap so listeners re-reading values see the new cache.
			OnSourceChanged(null);
			LogInvalidKeys(newCache);
		}

		private void StartWatchingForChanges(string fileLocation, Action changeHandler)
		{
			string fileName = Path.GetFileName(fileLocation);
			string? directoryName = Path.GetDirectoryName(fileLocation);
			// Editors often raise several Changed events for one save. The 2000 ms debounce
			// collapses them into one reload.
			var fileEventThrottler = _debounceFactory.Create(changeHandler, 2000);
			
			// The debouncer is created before this check, but it is only wired to events when a
			// directory is known.
			if (directoryName == null)
			{
				Logger.Warn($"Failed to start watching file '{Log.Mask(fileName)}', file directory unknown.");
				return;
			}

			var fileWatcher = _fileWatcherWrapFactory();
			fileWatcher.Filter = fileName;
			fileWatcher.Path = directoryName;
			// Includes FileName and CreationTime so that saves which replace the file through a
			// rename or recreate are also noticed.
			fileWatcher.NotifyFilter = NotifyFilters.CreationTime | NotifyFilters.FileName | NotifyFilters.LastWrite;
			fileWatcher.Changed += (a, b) => fileEventThrottler.Invoke();
			fileWatcher.Created += (a, b) => fileEventThrottler.Invoke();
			fileWatcher.Renamed += (a, b) => fileEventThrottler.Invoke();
			fileWatcher.EnableRaisingEvents = true;

			Logger.Trace(() => $"Watching '{fileLocation}' for changes.");
		}

		/// <summary>
		/// Reads and parses the provided <see cref="fileLocation"/> file
		/// This function is intended to handle failures which often occur because of file operations
		/// which are multi-step in nature. These problems go away on their own when the process
		/// executes more than once.
		/// This method is very simple, it tries to do what it needs in a timely fashion. The second
		/// attempt is 500ms after the first, the third 1 second later, and then after that it blocks
		/// for a configurable amount of time. The default is 5 retries with a max duration of 10 seconds,
		/// i.e. slightly under a 2 second debounce window.
		/// </summary>
		private void ReadChangedConfigFile(string fileLocation)
		{
			Logger.Trace(() => $"A change to '{fileLocation}' was detected, waiting for the dust to settle.");
			// Runs on the debounced callback thread, so Thread.Sleep below blocks only that
			// thread. On success the cache updates and the loop stops. If every attempt fails, the
			// previous cache stays active.
			var backoff = new ExponentialBackoffRetryStrategy(5, 500, 1000, 10000);
			foreach (var delay in backoff.NextRetry())
			{
				if (TryParseFile(fileLocation, out var keyValuePairs))
				{
					UpdateFileCache(keyValuePairs);
					return;
				}
				
				// Waits only after a failed attempt. The delay sequence comes from the retry
				// strategy's NextRetry.
				Thread.Sleep(delay);
			}

			Logger.Warn(() => $"Failed to read '{fileLocation}' after multiple attempts. Waiting until the next change to attempt parsing the file again.");
		}

		private void LogInvalidKeys(Dictionary<string, YamlSetting> newCache)
		{
			var validKeys = new HashSet<string>(_keyGenerator.Keys());
			var dynamicParentKeys = new HashSet<string>(_keyGenerator.ParentNodes());
			foreach (string key in newCache.Keys.Where(key => !validKeys.Contains(key)))
			{
				var setting = newCache[key];
				// A renamed key gets a pointer to its replacement instead of the generic
				// unknown-key warning.
				if (_changedKeyMap.TryGetCurrentKey(key, out string? newKey))
				{
					Logger.Warn(() => $"A deprecated key '{key}' was parsed (line:{setting.Line}, col:{setting.KeyColumn}). Please use '{newKey}' instead.");
				}
				else if (!dynamicParentKeys.Contains(setting.Key) || setting.Value != null)
				{
					Logger.Warn(() => $"An unknown or unsupported key '{key}' was parsed (line:{setting.Line}, col:{setting.KeyColumn}, value:'{setting.Value ?? "<null>"}'), and will be ignored.");
				}
			}

		}
	}
}
