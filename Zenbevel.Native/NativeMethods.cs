/*
 * Declares the Windows entry points and constants for three jobs: logging on as another account
 * and duplicating its token, starting a process under that token with the account's own
 * environment block, and connecting a network share with explicit credentials. SecurityContext
 * uses LogonUser, DuplicateTokenEx and CloseHandle. ProcessLauncher uses the environment-block
 * calls, CreateProcessAsUser and CloseHandle. WNetAddConnection uses the two WNet calls. The
 * structs are sequential so their field order matches the native layouts, and the Unicode charset
 * sends strings as UTF-16 to the wide-character entry points.
 */
using System;
using System.Runtime.InteropServices;

namespace Zenbevel.Native
{
    /// <summary>
    /// Logon types of LogonUser that the callers use.
    /// </summary>
    public enum LOGON_TYPE
    {
        LOGON32_LOGON_INTERACTIVE = 2,
        LOGON32_LOGON_NEW_CREDENTIALS = 9
    }

    /// <summary>
    /// Windows API entry points (advapi32, userenv, mpr, kernel32). They exist only on Windows.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// These are the logonProvider values for LogonUser: SecurityContext passes WINNT50 for
        /// new-credentials logons and DEFAULT for every other logon type.
        /// </summary>
        public const int LOGON32_PROVIDER_DEFAULT = 0;
        public const int LOGON32_PROVIDER_WINNT50 = 3;
        /// <summary>
        /// DuplicateTokenEx asks for whatever access the source token allows.
        /// </summary>
        public const uint MAXIMUM_ALLOWED = 0x02000000;
        public const int SecurityImpersonation = 2;
        /// <summary>
        /// CreateProcessAsUser needs a primary token, so GetDuplicatedToken converts the logon
        /// token with this type.
        /// </summary>
        public const int TokenPrimary = 1;
        public const uint CREATE_NO_WINDOW = 0x08000000;
        /// <summary>
        /// This flag is required because the block from CreateEnvironmentBlock is Unicode.
        /// </summary>
        public const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400;
        /// <summary>
        /// WNetAddConnection sets this dwType to connect a disk share.
        /// </summary>
        public const int RESOURCETYPE_DISK = 1;

        /// <summary>
        /// Callers must set cb to Marshal.SizeOf of this struct before calling CreateProcessAsUser.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct NETRESOURCE
        {
            public int dwScope, dwType, dwDisplayType, dwUsage;
            public string lpLocalName, lpRemoteName, lpComment, lpProvider;
        }

        /// <summary>
        /// SetLastError lets callers read Marshal.GetLastWin32Error after a false return and turn
        /// it into a Win32Exception.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool LogonUser(string user, string domain, string password, int logonType, int logonProvider, out IntPtr token);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonationLevel, int tokenType, out IntPtr newToken);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool CreateEnvironmentBlock(out IntPtr environment, IntPtr token, bool inherit);

        [DllImport("userenv.dll", SetLastError = true)]
        public static extern bool DestroyEnvironmentBlock(IntPtr environment);

        /// <summary>
        /// The WNet functions return the Win32 error code directly, with zero meaning success, so
        /// SetLastError is not needed.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetAddConnection2(ref NETRESOURCE netResource, string password, string userName, int flags);

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        public static extern int WNetCancelConnection2(string name, int flags, bool force);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr handle);
    }
}
