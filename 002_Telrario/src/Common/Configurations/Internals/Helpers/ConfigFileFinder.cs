/*
 * Finds the telrario_security.yaml configuration file by testing an ordered list of candidate
 * paths and keeping the first one that exists. GenerateSearchPaths lazily yields pairs of a path
 * and a source label. GetSearchPath tests each pair through the file wrapper and stops at the
 * first hit. A Lazy field caches the outcome, so the search runs at most once per instance, and
 * both public Try methods read that same cached result and agree on path and source.
 */
using Telrario.Common.Logs;
using Telrario.Common.Utilities;
using Telrario.Common.Wrappers;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;

namespace Telrario.Common.Configurations.Internals.Helpers;

/// <summary>
/// Locates telrario_security.yaml once per instance; the first existing candidate wins and later
/// ones are never tested.
/// </summary>
public class ConfigFileFinder
{
    /// <summary>
    /// The trimmed value of this environment variable is tested first when it is non-empty, and it
    /// names the file itself rather than a directory.
    /// </summary>
    public const string EnvConfigLocation = "TELRARIO_CONFIG_PATH";
    private static readonly ILogger Logger = NLogManager.CreateLogger(nameof(ConfigFileFinder));

    private readonly Lazy<SearchPathResult> _lazyCachedFileResult;
    private readonly IRuntimeUtil _runtimeUtil;
    private readonly ITelrarioDirectoryProvider _directoryProvider;
    private readonly IFileWrap _fileWrap;
    private readonly IEnvironmentWrap _environmentWrap;

    public ConfigFileFinder(IRuntimeUtil runtimeUtil,
        ITelrarioDirectoryProvider directoryProvider,
        IFileWrap fileWrap,
        IEnvironmentWrap environmentWrap)
    {
        _runtimeUtil = runtimeUtil;
        _directoryProvider = directoryProvider;
        _fileWrap = fileWrap;
        _environmentWrap = environmentWrap;
        // ExecutionAndPublication makes concurrent first callers wait for a single run of
        // GetSearchPath instead of each running its own search.
        _lazyCachedFileResult = new Lazy<SearchPathResult>(GetSearchPath, LazyThreadSafetyMode.ExecutionAndPublication);
    }

    public bool TryGetConfigFileLocation([NotNullWhen(true)] out string? filePath)
    {
        // The positional pattern deconstructs the successful record, while a
        // FailedSearchPathResult falls through to the null/false branch.
        if (_lazyCachedFileResult.Value is SuccessfulSearchPathResult(var fileLocation, _))
        {
            filePath = fileLocation;
            return true;
        }

        filePath = null;
        return false;
    }

    public bool TryGetConfigFileLocationSource([NotNullWhen(true)] out string? source)
    {
        if (_lazyCachedFileResult.Value is SuccessfulSearchPathResult(_, var src))
        {
            source = src;
            return true;
        }

        source = null;
        return false;
    }

    /// <summary>
    /// Because GenerateSearchPaths is an iterator, breaking on the first existing file means later
    /// candidates are never built; for example, the current directory isn't read when the
    /// environment path exists.
    /// </summary>
    private SearchPathResult GetSearchPath()
    {
        SearchPathResult? result = null;
        foreach (var searchPathResult in GenerateSearchPaths())
        {
            string? source = searchPathResult.Item2;
            string? path = searchPathResult.Item1;
            Logger.Debug(() => $"Testing search path '{searchPathResult}' from '{source}' for a configuration file.");
            if (!_fileWrap.Exists(path))
            {
                continue;
            }

            // Normalises the candidate, so a relative environment value resolves against the
            // current directory and the fallback's '..' segment is collapsed.
            var fullPath = Path.GetFullPath(path);
            Logger.Info(() => $"Located a configuration file at '{fullPath}'. This file will be parsed and sourced.");
            result = new SuccessfulSearchPathResult(fullPath, source);
            break;
        }

        if (result == null)
        {
            Logger.Info(() => "No 'telrario_security.yaml' file could be located, so no configuration file will be sourced." );
        }
        // A failed record is substituted so the cached value is never null and the Try methods can
        // pattern-match it.
        result ??= new FailedSearchPathResult();

        return result;
    }

    private IEnumerable<(string, string)> GenerateSearchPaths()
    {
        /* Search order for telrario_security.yaml:
         * - Env var TELRARIO_CONFIG_PATH
         * - AppDomain base directory
         * - AppDomainSetup.PrivateBinPath (if not null)
         * - Working directory
         * - Data directory
         * - Data directory equivalent under dotnet core
         */
        var envFilePath = _environmentWrap.GetEnvironmentVariable(EnvConfigLocation)?.Trim();
        // A value of only whitespace becomes empty after Trim and is skipped.
        if (!string.IsNullOrEmpty(envFilePath))
        {
            yield return (envFilePath, "environment");
        }
        yield return (Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "telrario_security.yaml"), "base-directory");
        var privateBinPath = AppDomain.CurrentDomain.RelativeSearchPath;
        if (privateBinPath != null)
        {
            yield return (Path.Combine(privateBinPath, "telrario_security.yaml"), "private-bin");
        }
        yield return (Path.Combine(Directory.GetCurrentDirectory(), "telrario_security.yaml"), "current-directory");
        yield return (Path.Combine(_directoryProvider.DataDirectory, "telrario_security.yaml"), "data-directory");
        /* .NET Core has its own 'ProgramData' equivalent, ending in 'dotnet'.
         * It is searched last, as a fallback, unless the data directory is a root directory.
         */
        if (_runtimeUtil.NetCore && !IsRoot(_directoryProvider.DataDirectory))
        {
            yield return (Path.Combine(_directoryProvider.DataDirectory, "..", "dotnet", "telrario_security.yaml"), "data-directory-fallback");
        }
    }

    /// <summary>
    /// Returns true when the full path equals its own root, ignoring case: 'C:\' has root 'C:\' and
    /// counts as a root, while 'C:\ProgramData' does not, and null counts as not a root.
    /// </summary>
    private static bool IsRoot(string? path)
        => path is not null && String.Equals(Path.GetPathRoot(path), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase);


    /// <summary>
    /// Closed result hierarchy: success carries the normalised path and the source label, and
    /// failure carries nothing.
    /// </summary>
    private abstract record SearchPathResult;

    private record SuccessfulSearchPathResult(string FilePath, string Source) : SearchPathResult;

    private record FailedSearchPathResult : SearchPathResult;
}
