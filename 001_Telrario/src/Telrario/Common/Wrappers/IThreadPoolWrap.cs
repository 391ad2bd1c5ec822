/*
 * Takes a plain Action to queue, with no state argument.
 */
namespace Telrario.Common.Wrappers
{
	using System;

	public interface IThreadPoolWrap
	{
		void QueueUserWorkItem(Action callBack);
	}
}
