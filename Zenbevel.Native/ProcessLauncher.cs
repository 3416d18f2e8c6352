using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace Zenbevel.Native
{
    public static class ProcessLauncher
    {
        /// <summary>
        /// Starts the command line as the token's user, with that user's environment block; false when
        /// the process could not be created. The handle given out is signaled when the process ends.
        /// </summary>
        public static bool LaunchProcessAsUserWithEnvironment(string commandLine, IntPtr token, out WaitHandle processExited)
        {
            processExited = null;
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
                processExited = new ManualResetEvent(false) { SafeWaitHandle = new SafeWaitHandle(processInfo.hProcess, true) };
                return true;
            }
            finally
            {
                NativeMethods.DestroyEnvironmentBlock(environment);
            }
        }
    }
}
