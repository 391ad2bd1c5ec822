/*
 * Reads the current app domain's target framework name and hands it unchanged to the version
 * parser. Whether a quirks version is reported, and what it is, depends entirely on that parser's
 * TryParse.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Telrario.Common.Utilities;

namespace Telrario.Common.Configurations.Internals.Helpers;

public class FrameworkQuirksVersionHelper(TargetFrameworkVersionParser frameworkVersionParser)
    : IFrameworkQuirksVersionHelper
{
    private readonly TargetFrameworkVersionParser _frameworkVersionParser = frameworkVersionParser;

    public bool TryGetQuirksVersion([NotNullWhen(true)] out Version? version)
    {
        var name = GetTargetFrameworkName();
        return _frameworkVersionParser.TryParse(name, out version);
    }

    private static string? GetTargetFrameworkName() => AppDomain.CurrentDomain.SetupInformation.TargetFrameworkName;
}
