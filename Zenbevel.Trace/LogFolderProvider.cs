/*
 * Builds the log folder from the machine-wide common application data folder, then
 * Zenbevel\ASPDE\Logs, then the entry assembly's name, so each executable logs into its own
 * subfolder.
 */
using System;

namespace Zenbevel.Trace
{
    public static class LogFolderProvider
    {
        public static String Get() {
            String logFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            logFolder = System.IO.Path.Combine(logFolder, "Zenbevel");
            logFolder = System.IO.Path.Combine(logFolder, "ASPDE");
            logFolder = System.IO.Path.Combine(logFolder, "Logs");
            logFolder = System.IO.Path.Combine(logFolder, System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
            return logFolder;
        }
    }
}
