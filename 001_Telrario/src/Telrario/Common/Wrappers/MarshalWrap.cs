/*
 * Instance wrapper over Marshal for turning the last Win32 error into an HRESULT and throwing its
 * exception.
 */
using System.Runtime.InteropServices;

namespace Telrario.Common.Wrappers
{
    public class MarshalWrap : IMarshalWrap
    {
        public int GetHRForLastWin32Error()
        {
            return Marshal.GetHRForLastWin32Error();
        }
        public void ThrowExceptionForHR(int errorCode)
        {
            Marshal.ThrowExceptionForHR(errorCode);
        }
    }
}
