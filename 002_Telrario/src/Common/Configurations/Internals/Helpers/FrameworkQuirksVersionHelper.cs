/*
 * Reports the quirks version by reading the current AppDomain's target framework name and handing
 * it to TargetFrameworkVersionParser, then returns whatever that parser's TryParse returns.
 */
using Telrario.Common.Utilities;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Telrario.Common.Configurations.Internals.Helpers;

public class FrameworkQuirksVersionHelper : IFrameworkQuirksVersionHelper
{
    private readonly TargetFrameworkVersionParser _frameworkVersionParser;

    public FrameworkQuirksVersionHelper(TargetFrameworkVersionParser frameworkVersionParser)
    {
        _frameworkVersionParser = frameworkVersionParser;
    }
    
    public bool TryGetQuirksVersion([NotNullWhen(true)] out Version? version)
    {
        var frameworkName = GetTargetFrameworkName();

        return _frameworkVersionParser.TryParse(frameworkName, out version);
    }

    private static string? GetTargetFrameworkName()
    {
        // The name can be null, and the parser alone decides what a null or unparseable name
        // yields.
        return AppDomain.CurrentDomain.SetupInformation.TargetFrameworkName;
    }
}
