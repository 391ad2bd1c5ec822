/*
 * Bit flags for the target of implicit use; WithMembers is 1 | 2 = 3 and Default equals Itself.
 */
namespace JetBrains.Annotations
{
    using System;

    [Flags]
    internal enum ImplicitUseTargetFlags
    {
        Default = Itself, 
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
}
