/*
 * Implements a client Farm over one shared farm-layer browser. Each accessor builds a fresh
 * wrapper around that same browser, and search roots are converted from client objects to farm
 * URIs first. Disposing the farm disposes the shared browser, and the wrappers it handed out still
 * refer to that browser afterwards.
 */
using System;
using System.Collections.Generic;
using Zenbevel.Sharepoint;

namespace Zenbevel.Sharepoint.Client
{
    internal class LocalFarm : Farm, IDisposable
    {
        private Zenbevel.Sharepoint.FarmBrowser FarmBrowser;

        public LocalFarm(Zenbevel.Sharepoint.FarmBrowser farmBrowser)
        {
            FarmBrowser = farmBrowser;
        }

        public FarmBrowser GetBrowser()
        {
            return new LocalFarmBrowser(FarmBrowser);
        }

        public AttachementsDownloader GetAttachementsDownloader()
        {
            return new LocalAttachementsDownloader(FarmBrowser);
        }

        /// <summary>
        /// Each call starts a new background search; the root's ObjectUri is converted to a
        /// FarmItemUri before the task is built.
        /// </summary>
        public SearchTask Search(FarmObject root, List<string> substrings)
        {
            return new LocalSearchTask(FarmBrowser, FarmObjectConverter.GetFarmItemUri(root.ObjectUri), substrings);
        }

        public StreamSearchTask SearchStreams(FarmObject root, List<string> substrings)
        {
            return new LocalStreamSearchTask(FarmBrowser, FarmObjectConverter.GetFarmItemUri(root.ObjectUri), substrings);
        }

        public SiteCollectionExporter GetExporter()
        {
            return new LocalSiteCollectionExporter(FarmBrowser);
        }

        public SiteCollectionImporter GetImporter()
        {
            return new LocalSiteCollectionImporter(FarmBrowser);
        }

        public void Dispose()
        {
            FarmBrowser.Dispose();
        }
    }
}
