/*
 * Pairs reading the last Win32 error as an HRESULT with throwing an exception for a given HRESULT.
 */
namespace Telrario.Common.Wrappers
{
    public interface IMarshalWrap
    {
        int GetHRForLastWin32Error();

        void ThrowExceptionForHR(int errorCode);
    }
}
