using System;
using System.Runtime.InteropServices;

namespace Zenbevel.Native
{
    public static class ProcessLauncher
    {
        /// <summary>
        /// Starts the command line as the token's user, with that user's environment block; false when
        /// the process could not be created.
        /// </summary>
        public static bool LaunchProcessAsUserWithEnvironment(string commandLine, IntPtr token)
        {
            IntPtr environment;
            if (!NativeMethods.CreateEnvironmentBlock(out environment, token, false))
                return false;
            try
            {
                var startupInfo = new NativeMethods.STARTUPINFO { cb = Marshal.SizeOf(typeof(NativeMethods.STARTUPINFO)), lpDesktop = @"winsta0\default" };
                NativeMethods.PROCESS_INFORMATION processInfo;
                if (!NativeMethods.CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false,
                        NativeMethods.CREATE_UNICODE_ENVIRONMENT | NativeMethods.CREATE_NO_WINDOW, environment, null, ref startupInfo, out processInfo))
                    return false;
                NativeMethods.CloseHandle(processInfo.hThread);
                NativeMethods.CloseHandle(processInfo.hProcess);
                return true;
            }
            finally
            {
                NativeMethods.DestroyEnvironmentBlock(environment);
            }
        }
    }
}
