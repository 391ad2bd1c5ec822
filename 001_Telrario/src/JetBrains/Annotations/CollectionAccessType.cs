/*
 * Combinable bit flags naming how a collection is accessed, with None as zero.
 */
namespace JetBrains.Annotations
{
    using System;

    [Flags]
    internal enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// Value 6, so this flag always carries the ModifyExistingContent bit plus bit 4.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4,
    }
}
