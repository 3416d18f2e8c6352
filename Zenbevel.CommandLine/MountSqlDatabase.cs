/*
 * Builds the acrocmd command line for mount mssql_database from a chosen backup. Options are added
 * in a fixed order: host, location, vault credentials, archive, backup id, items, destination
 * instance, the optional SQL login credentials, then log. Each is dropped when null or empty. Host
 * and backup id go in bare; the rest are quoted with ScreenQuotas escaping.
 */
using System;
using System.Text.RegularExpressions;
using Zenbevel.MsSql;

namespace Zenbevel.CommandLine
{
    internal class MountSqlDatabase : Command
    {
        public String Executor = String.Empty;
        public String Host = String.Empty;
        public String Location = String.Empty;
        public String Archive = String.Empty;
        public String BackupID = String.Empty;
        public String BackupItem = String.Empty;
        public String DestinationInstance = String.Empty;
        public String LogFile = String.Empty;
        public String UserName = String.Empty;
        public String Password = String.Empty;
        /// <summary>
        /// SqlDatabaseMounter sets this only for SQL Server authentication; when it is null, the
        /// second credentials option is left out.
        /// </summary>
        public Credentials SqlCredentials;

        public String GetExecutorName()
        {
            return Executor;
        }

        public String GetArguments()
        {
            String arguments = String.Format("{0}","mount mssql_database");
            // With host localhost, backup B and destination instance I, the line begins mount
            // mssql_database --host=localhost and later holds --backup=B and
            // --destination_instance="I".
            arguments = AddArgument(arguments, "host", Host);
            arguments = AddArgumentInQuotas(arguments, "loc", Location);
            arguments = AddArgumentPairInQuotas(arguments, "credentials", UserName, Password);
            arguments = AddArgumentInQuotas(arguments, "arc", Archive);
            arguments = AddArgument(arguments, "backup", BackupID);
            arguments = AddArgumentInQuotas(arguments, "items", BackupItem);
            arguments = AddArgumentInQuotas(arguments, "destination_instance", DestinationInstance);
            // A second credentials option is written here for the SQL login. It comes after the
            // vault credentials.
            if (this.SqlCredentials != null)
                arguments = AddArgumentPairInQuotas(arguments, "credentials",
                    this.SqlCredentials.GetUser(), this.SqlCredentials.GetPassword());
            arguments = AddArgumentInQuotas(arguments, "log", LogFile);
            return arguments;
        }

        private String AddArgument(String arguments, String argumentName, String argumentValue)
        {
            if (!String.IsNullOrEmpty(argumentValue))
            {
                arguments = String.Format("{0} --{1}={2}", arguments, argumentName, argumentValue);
            }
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

        private String AddArgumentPairInQuotas(String arguments, String argumentName, String argumentValue, String secondArgumentValue)
        {
            if (!String.IsNullOrEmpty(argumentValue))
            {
                // User u with password p gives --credentials="u,p"; the pair is joined before
                // escaping, so a quote in either part is escaped.
                arguments = String.Format("{0} --{1}=\"{2}\"", arguments, argumentName, ScreenQuotas(argumentValue + "," + secondArgumentValue));
            }
            return arguments;
        }

        private String ScreenQuotas(String theString)
        {
            // Backslashes before a quote and at the end are doubled and the quote is escaped, so
            // an item or path value stays inside its quotes.
            return theString == null ? theString : Regex.Replace(Regex.Replace(theString, @"(\\*)""", @"$1$1\"""), @"(\\+)$", "$1$1");
        }
    }
}
