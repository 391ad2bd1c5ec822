/*
 * Defines the attributes that record nullable reference annotations in metadata: a per-position
 * flag list, a default flag for a whole type or method, and a marker that flags these types as
 * embedded in this assembly.
 */
namespace System.Runtime.CompilerServices
{
    [Microsoft.CodeAnalysis.EmbeddedAttribute]
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Property |
        AttributeTargets.Field |
        AttributeTargets.Event |
        AttributeTargets.Parameter |
        AttributeTargets.ReturnValue |
        AttributeTargets.GenericParameter,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        /// <summary>
        /// One byte per position in the annotated type, in order; the single-byte constructor wraps
        /// its value in a one-element array.
        /// </summary>
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte value)
        {
            NullableFlags = new byte[] { value };
        }

        public NullableAttribute(byte[] value)
        {
            // Keeps the caller's array itself rather than a copy.
            NullableFlags = value;
        }
    }

    [Microsoft.CodeAnalysis.EmbeddedAttribute]
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Struct |
        AttributeTargets.Method |
        AttributeTargets.Interface |
        AttributeTargets.Delegate,
        AllowMultiple = false,
        Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        /// <summary>
        /// Default flag for members inside this scope that carry no NullableAttribute of their own.
        /// </summary>
        public readonly byte Flag;

        public NullableContextAttribute(byte value)
        {
            Flag = value;
        }
    }
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Applies itself to itself.
    /// </summary>
    [System.Runtime.CompilerServices.CompilerGenerated]
    [EmbeddedAttribute]
    internal sealed class EmbeddedAttribute : System.Attribute
    {
    }
}
