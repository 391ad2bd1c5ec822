/*
 * Finds the telrario_security.yaml configuration file and remembers the outcome for the life of
 * the instance. Both public Try methods read one lazily computed result, so whichever is called
 * first runs the search. The search walks candidate paths in priority order and stops at the first
 * one that exists, keeping its full path and a label for the candidate that matched. A failed
 * search is cached as well, so later calls report failure without searching again.
 */
namespace Telrario.Common.Configurations.Internals.Helpers;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using NLog;

public class ConfigFileFinder
{
    /// <summary>
    /// Its trimmed value is used as a complete file path, not a directory, and is tried before
    /// every other candidate.
    /// </summary>
    public const string EnvConfigLocation = "TELRARIO_CONFIG_PATH";
    private static readonly ILogger Logger = NLogManager.CreateLogger("ConfigFileFinder");
    private readonly IRuntimeUtil _runtimeUtil;
    private readonly ITelrarioDirectoryProvider _directoryProvider;
    private readonly IFileWrap _fileWrap;
    private readonly IEnvironmentWrap _environmentWrap;
    /// <summary>
    /// ExecutionAndPublication makes concurrent first callers wait for a single search rather than
    /// each running their own.
    /// </summary>
    private readonly Lazy<SearchPathResult> _lazyCachedFileResult;

    public ConfigFileFinder(IRuntimeUtil runtimeUtil, ITelrarioDirectoryProvider directoryProvider, IFileWrap fileWrap, IEnvironmentWrap environmentWrap)
    {
        _runtimeUtil = runtimeUtil;
        _directoryProvider = directoryProvider;
        _fileWrap = fileWrap;
        _environmentWrap = environmentWrap;

        _lazyCachedFileResult = new Lazy<SearchPathResult>(GetSearchPath, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public bool TryGetConfigFileLocation([NotNullWhen(true)] out string? filePath)
    {
        // The property pattern checks the type and extracts the path in one step, so a
        // FailedSearchPathResult falls through to false.
        if (_lazyCachedFileResult.Value is SuccessfulSearchPathResult { FilePath: var path })
        {
            filePath = path;
            return true;
        }

        filePath = null;
        return false;
    }

    public bool TryGetConfigFileLocationSource([NotNullWhen(true)] out string? source)
    {
        if (_lazyCachedFileResult.Value is SuccessfulSearchPathResult { Source: var src })
        {
            source = src;
            return true;
        }

        source = null;
        return false;
    }

    private SearchPathResult GetSearchPath()
    {
        // The candidates are generated lazily, so once one matches, the remaining paths and the
        // directory lookups behind them are never computed.
        foreach ((string searchPath, string source) in GenerateSearchPaths())
        {
            Logger.Debug(() => $"Testing search path '{searchPath}' from '{source}' for a configuration file.");
            if (_fileWrap.Exists(searchPath))
            {
                // A relative path, such as one from the environment variable, is resolved against
                // the current directory at the moment of the search.
                var fullPath = Path.GetFullPath(searchPath);
                Logger.Info(() => $"Located a configuration file at '{fullPath}'. This file will be parsed and sourced.");
                return new SuccessfulSearchPathResult(fullPath, source);
            }
        }


        Logger.Info(() => "No 'telrario_security.yaml' file could be located, so no configuration file will be sourced.");
        return new FailedSearchPathResult();
    }

    private IEnumerable<(string SearchPath, string Source)> GenerateSearchPaths()
    {
        // An environment variable *may* have the config path and file name,
        // if that's the case, we want to respect that first.
        var existingEnv = _environmentWrap.GetEnvironmentVariable(EnvConfigLocation)?.Trim();
        if (existingEnv is not null && !string.IsNullOrEmpty(existingEnv))
        {
            yield return (existingEnv, "environment");
        }

        yield return (Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "telrario_security.yaml"), "base-directory");
        // This is null when the app domain has no private bin path, and the candidate is skipped
        // in that case.
        if (AppDomain.CurrentDomain.RelativeSearchPath is not null)
        {
            yield return (Path.Combine(AppDomain.CurrentDomain.RelativeSearchPath, "telrario_security.yaml"), "private-bin");
        }

        yield return (Path.Combine(Directory.GetCurrentDirectory(), "telrario_security.yaml"), "current-directory");
        yield return (Path.Combine(_directoryProvider.DataDirectory, "telrario_security.yaml"), "data-directory");

        // The fallback is skipped on .NET Core and when the data directory is a root, which has no
        // parent for "..". For example, C:\Data\x yields
        // C:\Data\x\..\dotnet\telrario_security.yaml, which GetFullPath turns into
        // C:\Data\dotnet\telrario_security.yaml.
        if (!_runtimeUtil.NetCore && !IsRoot(_directoryProvider.DataDirectory))
        {
            yield return (Path.Combine(_directoryProvider.DataDirectory, "..", "dotnet", "telrario_security.yaml"), "data-directory-fallback");
        }
    }

    /// <summary>
    /// The check is case-insensitive. C:\ has root C:\ and full path C:\, so it returns true.
    /// C:\Data has root C:\, so it returns false. A null path returns false.
    /// </summary>
    private static bool IsRoot(string? path) => path is not null && string.Equals(Path.GetPathRoot(path), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);

    private abstract record SearchPathResult;

    private record SuccessfulSearchPathResult(string FilePath, string Source) : SearchPathResult;

    private record FailedSearchPathResult : SearchPathResult;
}
