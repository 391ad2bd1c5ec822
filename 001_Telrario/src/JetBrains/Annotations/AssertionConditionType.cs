/*
 * Enumerates four assertion conditions, each fixed at an explicit value from 0 to 3.
 */
namespace JetBrains.Annotations
{
    internal enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3,
    }
}
