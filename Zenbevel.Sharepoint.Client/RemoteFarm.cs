/*
 * Stands for a farm the agent has opened, known here only by its ID, and hands out objects that
 * work on it. Browser, exporter and importer each get a channel that is first bound to the farm ID
 * and then owned by the returned object. The attachment downloader gets an unbound channel and
 * stamps the ID on each request instead. Search tasks get the provider and endpoint and open their
 * own channels. Dispose closes the farm on the agent over a new control channel.
 */
using System;
using System.Collections.Generic;

using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    #region RemoteFarm
    internal class RemoteFarm : Farm {
        public RemoteFarm( ClientChannelProvider channelProvider, WcfEndpoint endpoint, Guid farmID ) {
            ChannelProvider = channelProvider;
            Endpoint = endpoint;
            FarmID = farmID;
        }

        public FarmBrowser GetBrowser() {
            // The returned browser disposes this channel in its own Dispose.
            Communication<IFarmBrowseService> communication = ChannelProvider.CreateClient<IFarmBrowseService>( Endpoint );
            try {
                communication.GetProxy().BindFarm( FarmID );
            } catch {
                // The channel passes to the returned object only after the bind succeeds.
                communication.Dispose();
                throw;
            }
            return new RemoteFarmBrowser( communication );
        }

        public AttachementsDownloader GetAttachementsDownloader( ) {
            // No bind call here, because the downloader sends the farm ID with every request.
            Communication<IFarmDownloadService> communication = ChannelProvider.CreateClient<IFarmDownloadService>( Endpoint );
            return new RemoteAttachementsDownloader( communication, FarmID );
        }

        public SearchTask Search( FarmObject root, List<string> substrings ) {
            // The search starts in the task's constructor, so this call already contacts the
            // agent.
            return new RemoteSearchTask( ChannelProvider, Endpoint, FarmID, root, substrings );
        }

        public StreamSearchTask SearchStreams( FarmObject root, List<string> substrings ) {
            return new RemoteStreamSearchTask( ChannelProvider, Endpoint, FarmID, root, substrings );
        }

        public SiteCollectionExporter GetExporter() {
            Communication<IFarmExportService> communication = ChannelProvider.CreateClient<IFarmExportService>( Endpoint );
            try {
                communication.GetProxy().BindExportService( FarmID );
            } catch {
                // The channel passes to the returned object only after the bind succeeds.
                communication.Dispose();
                throw;
            }
            return new RemoteSiteCollectionExporter( communication );
        }

        public SiteCollectionImporter GetImporter() {
            Communication<IFarmImportService> communication = ChannelProvider.CreateClient<IFarmImportService>( Endpoint );
            try {
                communication.GetProxy().BindImportService( FarmID );
            } catch {
                // The channel passes to the returned object only after the bind succeeds.
                communication.Dispose();
                throw;
            }
            return new RemoteSiteCollectionImporter( communication );
        }

        /// <summary>
        /// Closes the farm on the agent.
        /// </summary>
        public void Dispose( ) {
            using ( Communication<IFarmControlService> communication = ChannelProvider.CreateClient<IFarmControlService>( Endpoint ) ) {
                IFarmControlService proxy = communication.GetProxy();
                // Blocks until the agent reports the close as complete or the default one-hour
                // wait runs out.
                AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartCloseFarm( FarmID ), proxy.EndCloseFarm );
            }
        }

        ClientChannelProvider ChannelProvider;
        WcfEndpoint Endpoint;
        Guid FarmID = Guid.Empty;
    }
    #endregion
}
