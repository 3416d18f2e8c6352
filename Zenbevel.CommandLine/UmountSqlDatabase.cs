/*
 * Builds the acrocmd command line for umount mssql_database from the mounted target item and the
 * log path. Both are quoted and escaped, and each is left out when empty.
 */
using System;
using System.Text.RegularExpressions;

namespace Zenbevel.CommandLine
{
    internal class UmountSqlDatabase : Command
    {
        public String Executor = String.Empty;
        public String TargetDatabaseItem = String.Empty;
        public String LogFile = String.Empty;

        public String GetExecutorName()
        {
            return Executor;
        }

        public String GetArguments()
        {
            String arguments = String.Format("{0}", "umount mssql_database");
            // With target inst/db and log L the result is: umount mssql_database --items="inst/db"
            // --log="L".
            arguments = AddArgumentInQuotas(arguments, "items", TargetDatabaseItem);
            arguments = AddArgumentInQuotas(arguments, "log", LogFile);
            return arguments;
        }

        private String AddArgumentInQuotas(String arguments, String argumentName, String argumentValue)
        {
            if (!String.IsNullOrEmpty(argumentValue))
            {
                arguments = String.Format("{0} --{1}=\"{2}\"", arguments, argumentName, ScreenQuotas(argumentValue));
            }
            return arguments;
        }

        private String ScreenQuotas(String theString)
        {
            // Same escaping as the other commands: backslashes before a quote or at the end are
            // doubled and quotes are escaped, so the item stays inside its quotes.
            return theString == null ? theString : Regex.Replace(Regex.Replace(theString, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1");
        }
    }
}
