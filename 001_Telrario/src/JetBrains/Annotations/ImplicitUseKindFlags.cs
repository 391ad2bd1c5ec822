/*
 * Bit flags for kinds of implicit use, combinable with bitwise OR.
 */
namespace JetBrains.Annotations
{
    using System;

    [Flags]
    internal enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Default is 1 | 2 | 4 = 7, built from members declared below it, and it leaves out the 8
        /// flag.
        /// </summary>
        Default = ImplicitUseKindFlags.Access | ImplicitUseKindFlags.Assign | ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature, 
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8,
    }
}
