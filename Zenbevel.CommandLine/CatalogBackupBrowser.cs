/*
 * Finds the backups of one SQL Server database by walking three catalog levels: server, instance,
 * then database. Each level is a child listing from CatalogNodeBrowser, which runs acrocmd once
 * per call. The database node's ArchiveLocation then feeds a CatalogNodeBackupsProvider, which
 * returns the backup list. Failures reported by the tool come back as an AcrocmdError, not an
 * exception. A name that matches nothing ends the walk with a null error and a null result.
 */
using System;
using System.Collections.Generic;

namespace Zenbevel.CommandLine
{
    public class CatalogBackupBrowser
    {
        private CatalogNodeBrowser NodeBrowser;

        public CatalogBackupBrowser(string vaultLocation)
        {
            NodeBrowser = new CatalogNodeBrowser(vaultLocation);
        }

        public AcrocmdError GetSqlBackups(string serverName, string instanceName, string databaseName,
            out List<CatalogNodeBackup> result, string userName = "", string password = "")
        {
            result = null;

            CatalogNode server;
            AcrocmdError error = FindServer(serverName, out server, userName, password);
            // A server that is not found is not an error: error is null here, so the caller gets
            // null back and result stays null.
            if (error != null || server == null)
            {
                return error;
            }

            CatalogNode instance;
            error = FindChild(server, instanceName, out instance, userName, password);
            if (error != null || instance == null)
            {
                return error;
            }

            CatalogNode database;
            error = FindChild(instance, databaseName, out database, userName, password);
            if (error != null || database == null)
            {
                return error;
            }

            CatalogNodeBackupsProvider nodeBackupProvider = new CatalogNodeBackupsProvider(database.ArchiveLocation);
            return nodeBackupProvider.GetNodeBackups(database, out result, userName, password);
        }

        private AcrocmdError FindServer(string serverName, out CatalogNode child, string userName, string password)
        {
            child = null;


            List<CatalogNode> nodeChildren;
            AcrocmdError error = NodeBrowser.GetNodeChildren(NodeBrowser.GetSqlRootNode(), out nodeChildren,
                userName, password);
            if (error != null)
            {
                return error;
            }

            if (nodeChildren != null)
            {
                // Domain suffixes are cut from both the searched name and each node name, so
                // "db01.corp" compared with a node "DB01.other" becomes "db01" against "DB01".
                String serverAlias = TrimDomainGarbage(serverName);
                foreach (CatalogNode item in nodeChildren)
                {
                    // Matching is by prefix, so the first listed node whose short name starts with
                    // the alias wins; an alias "db" would match "db01".
                    if (TrimDomainGarbage(item.Name).StartsWith(
                        serverAlias, StringComparison.InvariantCultureIgnoreCase))
                    {
                        child = item;
                        break;
                    }
                }
            }

            return null;
        }

        private AcrocmdError FindChild(CatalogNode parent, string childNodeName, out CatalogNode child,
            string userName = "", string password = "")
        {
            child = null;
            List<CatalogNode> nodeChildren;
            AcrocmdError error = NodeBrowser.GetNodeChildren(parent, out nodeChildren, userName, password);
            if (error != null)
            {
                return error;
            }
            if (nodeChildren != null)
            {
                // Instance and database names must match in full, ignoring case, unlike the prefix
                // match used for servers; the first match in list order is taken.
                child = nodeChildren.Find(item => item.Name.Equals(childNodeName, StringComparison.InvariantCultureIgnoreCase));
            }
            return null;
        }

        private String TrimDomainGarbage(String name)
        {
            // Cuts at the first dot; a name without a dot comes back whole.
            int index = name.IndexOf(".");
            return name.Substring(0, index == -1 ? name.Length : index);
        }
    }
}
