/*
 * Loads key=value overrides from a file named telrario.override, found in the application's base
 * directory, relative search path or current directory, checked in that order. Initialize must run
 * before lookups see anything: it locates the file, parses it and copies the pairs into an
 * in-memory dictionary that TryGetValue reads. A parse failure or exception is logged as a warning
 * instead of propagating.
 */
using Telrario.Common.Logs;
using Telrario.Common.Wrappers;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Telrario.Common.Configurations.Internals.ValueSources
{
    /// <summary>
    /// File-sourced override configuration. This will override any other configuration values.
    /// </summary>
    public class OverrideFileValueSource : ValueSource, IOverrideFileValueSource
    {
        private static readonly NLog.ILogger Logger = NLogManager.CreateLogger("OverrideFileValueSource");
        private const string TelrarioEnvFileName = "telrario.override";

        private readonly IFileWrap _fileWrap;
        private readonly IDictionary<string, string> _overrides = new Dictionary<string, string>();

        public OverrideFileValueSource(IFileWrap fileWrap)
        {
            _fileWrap = fileWrap;
        }

        public override void Initialize()
        {
            // Exceptions from probing, opening or parsing the file are caught here so they never
            // escape Initialize; base.Initialize runs either way.
            try
            {
                if (TryGetOverrideFile(out var filePath))
                {
                    if (TryParseOverrideFile(filePath, out var overrides))
                    {
                        Logger.Info(() => $"Found an override file at '{filePath}'. These variables will be sourced.");

                        foreach(var keyValuePair in overrides)
                        {
                            _overrides.Add(keyValuePair);
                        }

                        Logger.Info(() => $"A total of {_overrides.Count} values were sourced from the override file at '{filePath}'.");
                    }
                    else
                    {
                        Logger.Warn(() => $"Found an override file at '{filePath}', but failed to parse the content. These variables will be ignored.");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, () => $"An exception was handled while initializing the OverrideFileValueSource. This source will be ignored.");
            }

            base.Initialize();
        }

        public bool TryGetValue(string key, [NotNullWhen(true)] out string value)
        {
            // A key present with an empty value, such as from a line 'Key=', counts as absent.
            return _overrides.TryGetValue(key, out value) && !string.IsNullOrEmpty(value);
        }

        private bool TryGetOverrideFile(out string filePath)
        {
            // Probe order matters: the first directory containing the file wins.
            // RelativeSearchPath can be null, which the check below skips.
            var directories = new[]
            {
                AppDomain.CurrentDomain.BaseDirectory,
                AppDomain.CurrentDomain.RelativeSearchPath,
                Directory.GetCurrentDirectory()
            };

            for (var i = 0; i < directories.Length; i++)
            {
                var directory = directories[i];
                if (directory != null)
                {
                    var probablePath = Path.Combine(directory, TelrarioEnvFileName);
                    if (_fileWrap.Exists(probablePath))
                    {
                        filePath = probablePath;
                        return true;
                    }
                }
            }

            filePath = null;
            return false;
        }

        private bool TryParseOverrideFile(string filePath, out Dictionary<string, string> overrides)
        {
            overrides = new Dictionary<string, string>();

            using (var stream = _fileWrap.OpenRead(filePath))
            using (var sr = new StreamReader(stream))
            {
                while (!sr.EndOfStream)
                {
                    // Lines are trimmed before the blank and comment checks, so indented '#' lines
                    // are comments too.
                    var line = sr.ReadLine()?.Trim();
                    if (string.IsNullOrEmpty(line))
                    {
                        continue;
                    }

                    if (line.StartsWith("#"))
                    {
                        continue;
                    }

                    // Splitting into at most two parts keeps any later '=' in the value: 'A = b=c'
                    // gives key 'A' and value 'b=c'.
                    var split = line.Split(new[] { '=' }, 2);
                    switch (split.Length)
                    {
                        case 2:
                            // A key repeated in the file makes Add throw; Initialize catches that,
                            // and the whole file is ignored.
                            overrides.Add(split[0].Trim(), split[1].Trim());
                            break;
                        // A line with no '=' is skipped rather than failing the parse.
                        case 1:
                            continue;
                        default:
                            return false;
                    }

                }

                return true;
            }
        }
    }
}
