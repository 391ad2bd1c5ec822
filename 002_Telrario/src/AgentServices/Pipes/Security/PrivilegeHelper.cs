/*
 * Tries to enable SeCreateGlobalPrivilege, the Windows right to create objects in the global
 * namespace, in the current process's token. It returns true only when every native step reports
 * success.
 */
using NLog;
using System;

namespace Telrario.AgentServices.Pipes.Security
{
    public class PrivilegeHelper : IPrivilegeHelper
    {
        private const string SeCreateGlobalName = "SeCreateGlobalPrivilege";
        private const uint SePrivilegeEnabled = 0x2;
        private const uint TokenQuery = 0X00000008;
        private const uint TokenAdjustPrivileges = 0X00000020;

        public bool AddGlobalPrivilege()
        {
            NativeMethods.TOKEN_PRIVILEGES tokenPrivileges;
            bool hasOpened;
            IntPtr tokenHandle;
            try
            {
                hasOpened = NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), TokenAdjustPrivileges | TokenQuery, out tokenHandle);
            }
            catch (TypeLoadException)
            {
                // Without Windows' advapi32 and kernel32 (Mono on Unix: DllNotFoundException or
                // EntryPointNotFoundException) there is no token to open.
                return false;
            }
            if (!hasOpened)
            {
                return false;
            }

            // A null system name looks the privilege up on the local machine, which gives the LUID
            // that identifies it within the token.
            var hasFoundValue = NativeMethods.LookupPrivilegeValue(null, SeCreateGlobalName, out var luid);
            if (!hasFoundValue)
            {
                // Once the token has been opened, its handle is closed on every later path.
                NativeMethods.CloseHandle(tokenHandle);
                return false;
            }

            tokenPrivileges.PrivilegeCount = 1;
            tokenPrivileges.Attributes = SePrivilegeEnabled;
            tokenPrivileges.Luid = luid;

            // Passing false for DisableAllPrivileges, with a zero-length, null previous-state
            // buffer, enables only the one listed privilege and does not return its old state.
            var success = NativeMethods.AdjustTokenPrivileges(
                tokenHandle,
                false,
                ref tokenPrivileges,
                0,
                IntPtr.Zero,
                IntPtr.Zero);
            NativeMethods.CloseHandle(tokenHandle);
            if (!success)
            {
                return false;
            }

            return true;
        }
    }
}
