/*
 * Lists the children of a catalog node by running acrocmd's get node_children against one archive
 * location and parsing the XML log it leaves. A node is addressed by its projection and its Guid.
 * A root node has only a projection set, so its empty Guid drops the node_id argument. Children
 * inherit the parent's projection and this provider's location, so they can be passed straight
 * back into GetNodeChildren to go down one more level.
 */
using System;
using System.Collections.Generic;
using Zenbevel.File;

namespace Zenbevel.CommandLine
{
    internal class CatalogNodeProvider
    {
        private string ArchiveLocation = String.Empty;
        private Executor CommandLine = new Executor();
        private AcrocmdLogParser LogParser = new AcrocmdLogParser();

        public CatalogNodeProvider(string archiveLocation)
        {
            ArchiveLocation = archiveLocation;
        }

        public CatalogNode GetSqlRootNode()
        {
            // The SQL root has the catalog::mssql projection and no Guid, so listing its children
            // omits node_id and asks for the top level of that projection.
            return new CatalogNode { Projection = "catalog::mssql", ArchiveLocation = ArchiveLocation};
        }

        public AcrocmdError GetRootNodes(string projection, out List<CatalogNode> result)
        {
            // This root gets no ArchiveLocation; GetNodeChildren sends the provider's own
            // location, so the field is not read for the call.
            CatalogNode rootNode = new CatalogNode();
            rootNode.Projection = projection;

            return GetNodeChildren(rootNode, out result);
        }

        public AcrocmdError GetNodeChildren(CatalogNode parentNode, out List<CatalogNode> result,
            string userName = "", string password = "")
        {
            result = null;

            GetNodeChildren getNodeChildren = new GetNodeChildren();
            getNodeChildren.Executor = AcrocmdInfo.GetAcrocmdExePath();
            getNodeChildren.Location = ArchiveLocation;
            getNodeChildren.TreeType = "catalog";
            getNodeChildren.Projection = parentNode.Projection;
            getNodeChildren.NodeID = parentNode.Guid;
            getNodeChildren.LogFile = TemporaryFileUtilities.CreateFileName("xml");
            getNodeChildren.UserName = userName;
            getNodeChildren.Password = password;
            CommandLine.Execute(getNodeChildren);
            GetNodeChildrenResult parserResult;
            try
            {
                parserResult = LogParser.ParseGetNodeChildren(getNodeChildren.LogFile);
            }
            finally
            {
                // Deleted even when the parser throws.
                TemporaryFileUtilities.TryDelete(getNodeChildren.LogFile);
            }
            if (parserResult != null && parserResult.NodeChildrenList != null)
            {
                result = parserResult.NodeChildrenList;
                foreach (CatalogNode n in result)
                {
                    n.ArchiveLocation = ArchiveLocation;
                    // The log gives only a name and a guid per child, so the projection is copied
                    // from the parent; a later GetNodeChildren call on a child then sends the same
                    // projection.
                    n.Projection = parentNode.Projection;
                }
            }

            // A log with another root gives a null parser result, which is reported as success
            // with result still null.
            if (parserResult != null)
            {
                return parserResult.Error;
            }
            return null;
        }
    }
}
