/*
 * Lists the backups stored for one catalog node. It runs acrocmd's get node_backups with a
 * temporary XML log and parses that log. Each parsed backup is stamped with the queried node and
 * with this provider's archive location before it is returned. Any error the tool wrote into the
 * log is returned, not thrown.
 */
using System;
using System.Collections.Generic;
using Zenbevel.File;

namespace Zenbevel.CommandLine
{
    public class CatalogNodeBackupsProvider
    {
        private string ArchiveLocation = String.Empty;
        private Executor CommandLine = new Executor();
        private AcrocmdLogParser LogParser = new AcrocmdLogParser();

        public CatalogNodeBackupsProvider(string archiveLocation)
        {
            ArchiveLocation = archiveLocation;
        }

        public AcrocmdError GetNodeBackups(CatalogNode node, out List<CatalogNodeBackup> result,
            string userName = "", string password = "")
        {
            result = null;

            GetNodeBackups getNodeBackups = new GetNodeBackups();
            getNodeBackups.Executor = AcrocmdInfo.GetAcrocmdExePath();
            getNodeBackups.Location = ArchiveLocation;
            getNodeBackups.NodeID = node.Guid;
            getNodeBackups.LogFile = TemporaryFileUtilities.CreateFileName("xml");
            getNodeBackups.UserName = userName;
            getNodeBackups.Password = password;
            // The returned Output is ignored; results come only from the log file the tool writes.
            CommandLine.Execute(getNodeBackups);
            GetNodeBackupsResult parserResult;
            try
            {
                parserResult = LogParser.ParseGetNodeBackups(getNodeBackups.LogFile);
            }
            finally
            {
                // Deleted even when a missing, empty or malformed log makes the parser throw.
                TemporaryFileUtilities.TryDelete(getNodeBackups.LogFile);
            }
            if (parserResult != null && parserResult.NodeBackupList != null)
            {
                result = parserResult.NodeBackupList;
                foreach (CatalogNodeBackup b in result)
                {
                    b.Node = node;
                    // Overwrites the location read from the log with the location this provider
                    // was built with.
                    b.Location = ArchiveLocation;
                }
            }

            // A log whose root is not get_node_backups gives a null parser result, which is
            // reported as success with result still null.
            if (parserResult != null)
            {
                return parserResult.Error;
            }
            return null;
        }
    }
}
