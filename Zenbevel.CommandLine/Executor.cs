/*
 * Runs a Command as a hidden child process with redirected streams and blocks until it exits.
 * Output and error lines are gathered through the handlers of an Output object.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Zenbevel.CommandLine
{
    internal class Executor
    {
        private ManualResetEvent ProcessExitedEvent = new ManualResetEvent(false);

        public Output Execute(Command command)
        {
            Output output = new Output();
            using (Process process = new Process())
            {
                process.StartInfo.FileName = command.GetExecutorName();
                process.StartInfo.Arguments = command.GetArguments();
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardInput = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.StartInfo.CreateNoWindow = true;
                process.EnableRaisingEvents = true;
                process.Exited += ProcessExited;
                process.ErrorDataReceived += output.ErrorDataHandler;
                process.OutputDataReceived += output.OutputDataHandler;
                process.Start();
                process.BeginErrorReadLine();
                process.BeginOutputReadLine();
                // The WaitForExit overload without a timeout also waits for the asynchronous
                // output and error reads to reach end of stream, so the returned Output is
                // complete.
                process.WaitForExit();
            }
            return output;
        }

        private void ProcessExited(Object sender, EventArgs args)
        {
            ProcessExitedEvent.Set();
        }
    }
}
