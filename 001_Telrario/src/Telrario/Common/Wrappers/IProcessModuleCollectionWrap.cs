/*
 * An enumerable of IProcessModuleWrap entries that also reports its count.
 */
namespace Telrario.Common.Wrappers
{
    using System.Collections.Generic;

    public interface IProcessModuleCollectionWrap : IEnumerable<IProcessModuleWrap>
    {
        int Count { get; }
    }
}
