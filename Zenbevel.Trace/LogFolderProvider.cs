using System;

namespace Zenbevel.Trace
{
    public static class LogFolderProvider
    {
        public static String Get() {
            // CommonApplicationData is shared by all users, so the log folder lives per machine,
            // with one subfolder per entry assembly.
            String logFileName = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            logFileName = System.IO.Path.Combine(logFileName, "Zenbevel");
            logFileName = System.IO.Path.Combine(logFileName, "ASPDE");
            logFileName = System.IO.Path.Combine(logFileName, "Logs");
            // GetEntryAssembly returns null in some hosts, and this line then throws.
            logFileName = System.IO.Path.Combine(logFileName, System.Reflection.Assembly.GetEntryAssembly().GetName().Name);
            return logFileName;
        }
    }
}
