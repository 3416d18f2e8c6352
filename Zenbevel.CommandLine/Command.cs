namespace Zenbevel.CommandLine
{
    /// <summary>
    /// Command that needs to be run via command line
    /// </summary>
    internal interface Command
    {
        /// <returns>Full name of executable file</returns>
        string GetExecutorName();

        /// <summary>
        /// Passed as one string, so quoting of arguments with spaces is up to the implementer.
        /// </summary>
        string GetArguments();
    }
}
