/*
 * Mounts a SQL Server database from a catalog backup onto a destination instance through acrocmd,
 * and unmounts it again. Mount builds a MountSqlDatabase command from the backup's location,
 * archive, backup id and item, runs it, parses the temporary XML log and deletes it. The returned
 * MountedDatabase holds the target item that Umount later passes back to acrocmd. Both methods
 * return the log's AcrocmdError rather than throwing, but a missing or unreadable log throws from
 * the parser.
 */
using System;
using Zenbevel.File;

namespace Zenbevel.CommandLine
{
    public class SqlDatabaseMounter
    {
        private Executor CommandLine = new Executor();
        private AcrocmdLogParser LogParser = new AcrocmdLogParser();

        public AcrocmdError Mount(CatalogNodeBackup sqlNodeBackup, string destinationInstance,
            Zenbevel.MsSql.Credentials instanceCredentials, out MountedDatabase result,
            string userName = "", string password = "")
        {
            result = null;

            MountSqlDatabase mountSqlDatabase = new MountSqlDatabase();
            mountSqlDatabase.Executor = AcrocmdInfo.GetAcrocmdExePath();
            // The mount is always requested on the local host.
            mountSqlDatabase.Host = "localhost";
            mountSqlDatabase.Location = sqlNodeBackup.Location;
            mountSqlDatabase.Archive = sqlNodeBackup.Archive;
            mountSqlDatabase.BackupID = sqlNodeBackup.BackupID;
            mountSqlDatabase.BackupItem = sqlNodeBackup.BackupItem;
            mountSqlDatabase.DestinationInstance = destinationInstance;
            mountSqlDatabase.LogFile = TemporaryFileUtilities.CreateFileName("xml");
            mountSqlDatabase.UserName = userName;
            mountSqlDatabase.Password = password;

            // SQL login credentials are sent only for SQL Server authentication; with any other
            // mode, or with no credentials, that option is omitted.
            if (instanceCredentials != null && instanceCredentials.GetAuthenticationMode() == Zenbevel.MsSql.AuthenticationMode.SQLServerAuthentication)
                mountSqlDatabase.SqlCredentials = instanceCredentials;

            CommandLine.Execute(mountSqlDatabase);
            MountDatabaseResult parserResult;
            try
            {
                parserResult = LogParser.ParseMountDatabase(mountSqlDatabase.LogFile);
            }
            finally
            {
                TemporaryFileUtilities.TryDelete(mountSqlDatabase.LogFile);
            }
            // An empty list, from a list with no valid rows, leaves result null as a failed mount.
            if (parserResult != null && parserResult.MountedItems != null && parserResult.MountedItems.Count > 0)
            {
                result = new MountedDatabase();
                result.MountedSqlNodeBackup = sqlNodeBackup;
                // Only the first row is used.
                result.SourceDatabaseItem = parserResult.MountedItems[0].SourceDatabaseItem;
                result.TargetDatabaseItem = parserResult.MountedItems[0].TargetDatabaseItem;

                result.Database = new Zenbevel.MsSql.DatabaseInfo();
                // The database name is the second part of the target item split on '/'; a target
                // "inst/db" gives "db". A target with no slash throws IndexOutOfRangeException.
                result.Database.Name = result.TargetDatabaseItem.Split(new Char[] { '/' })[1];
            }

            // An error can come back together with a non-null result, because both are read from
            // the same log.
            if (parserResult != null)
            {
                return parserResult.Error;
            }
            return null;
        }

        public AcrocmdError Umount(MountedDatabase mountedDatabase)
        {
            UmountSqlDatabase umountDatabase = new UmountSqlDatabase();
            umountDatabase.Executor = AcrocmdInfo.GetAcrocmdExePath();
            // Only the target item says what to unmount; no location, host or credentials are
            // sent.
            umountDatabase.TargetDatabaseItem = mountedDatabase.TargetDatabaseItem;
            umountDatabase.LogFile = TemporaryFileUtilities.CreateFileName("xml");
            CommandLine.Execute(umountDatabase);
            UmountDatabaseResult parserResult;
            try
            {
                parserResult = LogParser.ParseUmountDatabase(umountDatabase.LogFile);
            }
            finally
            {
                TemporaryFileUtilities.TryDelete(umountDatabase.LogFile);
            }

            if (parserResult != null)
            {
                return parserResult.Error;
            }
            return null;
        }
    }
}
