/*
 * Forwards every call to a CatalogNodeProvider bound to one vault location, making the internal
 * provider reachable through a public type.
 */
using System.Collections.Generic;

namespace Zenbevel.CommandLine
{
    public class CatalogNodeBrowser
    {
        private CatalogNodeProvider NodeProvider;

        public CatalogNodeBrowser(string vaultLocation)
        {
            NodeProvider = new CatalogNodeProvider(vaultLocation);
        }

        public CatalogNode GetSqlRootNode()
        {
            return NodeProvider.GetSqlRootNode();
        }

        /// <summary>
        /// No credentials are passed here, so the listing runs with an empty user name and
        /// password.
        /// </summary>
        public AcrocmdError GetRootNodes(string projection, out List<CatalogNode> result)
        {
            return NodeProvider.GetRootNodes(projection, out result);
        }

        public AcrocmdError GetNodeChildren(CatalogNode node, out List<CatalogNode> result,
            string userName = "", string password = "")
        {
            return NodeProvider.GetNodeChildren(node, out result, userName, password);
        }
    }
}
