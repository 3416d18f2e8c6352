using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Zenbevel.Native
{
    /// <summary>
    /// Logs the user on and impersonates him until Dispose. A failed logon throws Win32Exception.
    /// </summary>
    public class SecurityContext : IDisposable
    {
        private IntPtr Token;
        private IntPtr DuplicatedToken;
        private WindowsImpersonationContext Impersonation;

        public SecurityContext(string domain, string user, string password, LOGON_TYPE logonType)
        {
            // A new-credentials logon is only accepted by the WinNT50 provider.
            int provider = logonType == LOGON_TYPE.LOGON32_LOGON_NEW_CREDENTIALS ? NativeMethods.LOGON32_PROVIDER_WINNT50 : NativeMethods.LOGON32_PROVIDER_DEFAULT;
            if (!NativeMethods.LogonUser(user, domain, password, (int)logonType, provider, out Token))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            Impersonation = WindowsIdentity.Impersonate(Token);
        }

        /// <summary>
        /// A primary token of the logged-on user, for starting a process; it is closed with this object.
        /// </summary>
        public IntPtr GetDuplicatedToken()
        {
            if (DuplicatedToken == IntPtr.Zero &&
                !NativeMethods.DuplicateTokenEx(Token, NativeMethods.MAXIMUM_ALLOWED, IntPtr.Zero, NativeMethods.SecurityImpersonation, NativeMethods.TokenPrimary, out DuplicatedToken))
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return DuplicatedToken;
        }

        public void Dispose()
        {
            Impersonation.Undo();
            if (DuplicatedToken != IntPtr.Zero)
                NativeMethods.CloseHandle(DuplicatedToken);
            NativeMethods.CloseHandle(Token);
        }
    }
}
