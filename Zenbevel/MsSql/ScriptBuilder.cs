/*
 * Builds the T-SQL text for each database and login operation as plain strings. Names placed
 * inside square brackets go through EscapeIdentifier, and names placed inside quotes go through
 * EscapeLiteral, so one name can be escaped two ways in a single script. Enum values in ALTER
 * DATABASE SET clauses are written out by their member names. The column aliases in the login
 * query are what UserConsumer reads.
 */
using System;
using System.Linq;
using System.Text;

namespace Zenbevel.MsSql
{
    static class ScriptBuilder
    {
        /// <summary>
        /// Doubles single quotes for use inside a '...' literal, so "a'b" becomes "a''b". Null
        /// passes through and is formatted as empty text.
        /// </summary>
        private static string EscapeLiteral(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Doubles closing brackets for use inside [...], so "a]b" becomes "a]]b". Null passes
        /// through.
        /// </summary>
        private static string EscapeIdentifier(string value)
        {
            return value == null ? null : value.Replace("]", "]]");
        }

        /// <summary>
        /// Files named a.mdf and b.ldf for database Db give "CREATE DATABASE [Db] ON (FILENAME =
        /// 'a.mdf'), (FILENAME = 'b.ldf') FOR ATTACH". The comma goes after every file except the
        /// last. An empty array yields "ON FOR ATTACH".
        /// </summary>
        public static string AttachDatabaseScript(string databaseName, string[] databasefiles)
        {
            StringBuilder script = new StringBuilder();

            script.AppendFormat("CREATE DATABASE [{0}] ON", EscapeIdentifier(databaseName));
            for (int i = 0; i < databasefiles.Length; i++)
            {
                script.AppendFormat(" (FILENAME = '{0}'){1}", EscapeLiteral(databasefiles[i]), (i < databasefiles.Length - 1) ? "," : "");
            }
            script.Append(" FOR ATTACH");

            return script.ToString();
        }

        public static string DetachDatabaseScript(DatabaseInfo database)
        {
            return string.Format("EXEC sp_detach_db @dbname = N'{0}'", EscapeLiteral(database.Name));
        }

        public static string SetReadOnlyScript(DatabaseInfo database)
        {
            // ROLLBACK IMMEDIATE rolls back other sessions' open transactions so that the change
            // does not wait for them.
            return string.Format("ALTER DATABASE [{0}] SET READ_ONLY WITH ROLLBACK IMMEDIATE", EscapeIdentifier(database.Name));
        }

        public static string SetReadWriteScript(DatabaseInfo database)
        {
            return string.Format("ALTER DATABASE [{0}] SET READ_WRITE WITH ROLLBACK IMMEDIATE", EscapeIdentifier(database.Name));
        }

        public static string OfflineDatabaseScript(DatabaseInfo database)
        {
            return string.Format("ALTER DATABASE [{0}] SET OFFLINE WITH ROLLBACK IMMEDIATE", EscapeIdentifier(database.Name));
        }

        public static string AddDomainUserScript(string domain, string user)
        {
            StringBuilder script = new StringBuilder();
            script.AppendFormat("IF NOT EXISTS(SELECT name FROM sys.server_principals WHERE name = '{0}\\{1}')", EscapeLiteral(domain), EscapeLiteral(user));
            script.Append(" BEGIN");
            script.AppendFormat(" CREATE LOGIN [{0}\\{1}] FROM WINDOWS", EscapeIdentifier(domain), EscapeIdentifier(user));
            script.Append(" END");

            return script.ToString();
        }

        public static string RemoveDomainUserScript(string domain, string user)
        {
            StringBuilder script = new StringBuilder();
            // This mirrors AddDomainUserScript: the login is dropped only if it exists, so
            // removing an absent login does nothing.
            script.AppendFormat("IF EXISTS(SELECT name FROM sys.server_principals WHERE name = '{0}\\{1}')", EscapeLiteral(domain), EscapeLiteral(user));
            script.Append(" BEGIN");
            script.AppendFormat(" DROP LOGIN [{0}\\{1}]", EscapeIdentifier(domain), EscapeIdentifier(user));
            script.Append(" END");

            return script.ToString();
        }

        public static string IsRolememberScript(DatabaseInfo database, string role)
        {
            StringBuilder script = new StringBuilder();
            // USE switches the batch to the target database, so IS_ROLEMEMBER checks the caller's
            // role membership there; the result column is named rolemember.
            script.AppendFormat("USE [{0}]", EscapeIdentifier(database.Name));
            script.AppendFormat(" SELECT IS_ROLEMEMBER(N'{0}') AS rolemember", EscapeLiteral(role));

            return script.ToString();
        }

        public static string GetUsersInfoScript()
        {
            StringBuilder script = new StringBuilder();
            script.Append("SELECT ");
            // Builds a Urn such as Server[@Name='srv']/Login[@Name='x']. A quotename delimiter of
            // '''' wraps the name in single quotes.
            script.Append("'Server[@Name=' + quotename(CAST(serverproperty(N'Servername') AS sysname),'''')+ ']/Login[@Name=' + quotename(log.name,'''') + ']' AS [Urn]");
            script.Append(", log.name AS [Name]");
            // These are the sys.server_principals type codes mapped to numbers: Windows user 0,
            // Windows group 1, SQL login 2, certificate-mapped 3, and asymmetric-key-mapped 4.
            script.Append(", CASE WHEN N'U' = log.type THEN 0");
            script.Append(" WHEN N'G' = log.type THEN 1");
            script.Append(" WHEN N'S' = log.type THEN 2");
            script.Append(" WHEN N'C' = log.type THEN 3");
            script.Append(" WHEN N'K' = log.type THEN 4");
            script.Append(" END AS [LoginType]");
            script.Append(", log.is_disabled AS [IsDisabled]");
            script.Append(", log.create_date AS [CreateDate]");
            script.Append(" FROM sys.server_principals AS log");
            script.Append(" WHERE");
            script.Append(" (log.type in ('U', 'G', 'S', 'C', 'K')");
            // Principal IDs 101 to 255 and the ##MS_AgentSigningCertificate## login are left out
            // of the list.
            script.Append(" AND log.principal_id not between 101 and 255");
            script.Append(" AND log.name <> N'##MS_AgentSigningCertificate##')");
            script.Append(" ORDER BY");
            script.Append(" [Name] ASC");

            return script.ToString();
        }

        public static string SetSingleUserScript(DatabaseInfo database)
        {
            StringBuilder script = new StringBuilder();
            // These statements go in one batch, in order: switch to master, then change the access
            // mode of the target database.
            script.Append("USE master");
            script.AppendFormat(" ALTER DATABASE [{0}]", EscapeIdentifier(database.Name));
            script.Append(" SET SINGLE_USER");
            script.Append(" WITH ROLLBACK IMMEDIATE");
            return script.ToString();
        }

        public static string SetMultiUserScript(DatabaseInfo database)
        {
            StringBuilder script = new StringBuilder();
            script.Append("USE master");
            script.AppendFormat(" ALTER DATABASE [{0}]", EscapeIdentifier(database.Name));
            script.Append(" SET MULTI_USER");
            script.Append(" WITH ROLLBACK IMMEDIATE");
            return script.ToString();
        }

        public static string DatabaseStatusScript(DatabaseInfo database)
        {
            // DATABASEPROPERTYEX takes the database name as a string literal, so quote escaping
            // applies here rather than bracket escaping.
            return string.Format("SELECT DATABASEPROPERTYEX('{0}', 'Status')", EscapeLiteral(database.Name));
        }

        public static string SetDatabaseStatusScript(DatabaseInfo database, DatabaseStatus status)
        {
            // The enum name is used verbatim, so DatabaseStatus.OFFLINE yields "SET OFFLINE"; any
            // new member name must itself be a valid SET option.
            return string.Format("ALTER DATABASE [{0}] SET {1} WITH ROLLBACK IMMEDIATE", EscapeIdentifier(database.Name), status.ToString());
        }

        public static string DatabaseUpdateabilityScript(DatabaseInfo database)
        {
            return string.Format("SELECT DATABASEPROPERTYEX('{0}', 'Updateability')", EscapeLiteral(database.Name));
        }

        public static string SetDatabaseUpdateabilityScript(DatabaseInfo database, DatabaseUpdateability updateability)
        {
            return string.Format("ALTER DATABASE [{0}] SET {1} WITH ROLLBACK IMMEDIATE", EscapeIdentifier(database.Name), updateability.ToString());
        }

        public static string DatabaseUserAccessScript(DatabaseInfo database)
        {
            return string.Format("SELECT DATABASEPROPERTYEX('{0}', 'UserAccess')", EscapeLiteral(database.Name));
        }

        public static string SetDatabaseUserAccessScript(DatabaseInfo database, DatabaseUserAccess access)
        {
            return string.Format("ALTER DATABASE [{0}] SET {1} WITH ROLLBACK IMMEDIATE", EscapeIdentifier(database.Name), access.ToString());
        }

        public static string IsMemberOfRoleScript(string role)
        {
            // IS_SRVROLEMEMBER checks a server-level role and returns 1, 0, or NULL when the role
            // name is not valid.
            return string.Format("SELECT IS_SRVROLEMEMBER ('{0}')", EscapeLiteral(role));
        }

        public static string CheckDatabaseForSharepointContentScript(DatabaseInfo database)
        {
            StringBuilder result = new StringBuilder();
            // The query raises an error when the database has no dbo.Webs table, and returns
            // SiteId rows when it does.
            result.AppendFormat("USE [{0}]", EscapeIdentifier(database.Name));
            result.Append(" SELECT SiteId FROM dbo.Webs");
            return result.ToString();
        }

        public static string GetServerName()
        {
            return "SELECT SERVERPROPERTY('MACHINENAME') AS ServerName";
        }
        
        public static string GetInstanceName()
        {
            // The column alias is ServerName here too. SERVERPROPERTY('INSTANCENAME') is NULL for
            // a default instance.
            return "SELECT SERVERPROPERTY('INSTANCENAME') AS ServerName";
        }
    }
}
