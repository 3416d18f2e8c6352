using System.Collections.Generic;
using System.Diagnostics;

namespace Zenbevel.CommandLine
{
    /// <summary>
    /// Collects a command's standard output and standard error lines as the process raises its data
    /// events.
    /// </summary>
    internal class Output
    {
        private List<string> ErrorMessages = new List<string>();
        private List<string> RegularMessages = new List<string>();

        /// <summary>
        /// Gets error output
        /// </summary>
        /// <returns>A list of raw output strings</returns>
        public List<string> GetErrorMessages()
        {
            // Returns the live list, so lines added later by the handlers show up in it.
            return ErrorMessages;
        }

        /// <summary>
        /// Gets ordinary output
        /// </summary>
        /// <returns>A list of raw output strings</returns>
        public List<string> GetRegularMessages()
        {
            return RegularMessages;
        }

        public void OutputDataHandler(object sender, DataReceivedEventArgs args)
        {
            // A null Data marks the end of the stream, so it is not stored as a line.
            if (args.Data != null)
            {
                RegularMessages.Add(args.Data);
            }
        }

        /// <summary>
        /// Runs on a separate thread from OutputDataHandler, so the two lists fill independently
        /// and their relative order is lost.
        /// </summary>
        public void ErrorDataHandler(object sender, DataReceivedEventArgs args)
        {
            if (args.Data != null)
            {
                ErrorMessages.Add(args.Data);
            }
        }
    }
}
