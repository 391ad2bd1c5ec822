/*
 * Disposable file stream abstraction that exposes only its underlying SafeFileHandle.
 */
namespace Telrario.Common.Wrappers
{
    using Microsoft.Win32.SafeHandles;
    using System;

    public interface IFileStreamWrap : IDisposable
    {
		SafeFileHandle SafeFileHandle { get; }
	}
}
