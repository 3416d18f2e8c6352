/*
 * Runs a search on the agent whose results come back as file streams. The constructor binds a
 * short-lived channel to the farm, starts the stream search and keeps only the session ID.
 * CreateChannel then gives each reader its own download channel, and each
 * RemoteStreamSearchChannel sends the farm and session IDs with every ReadNext. Disposing the task
 * removes the search on the agent, while each reader channel is closed by its own Dispose.
 */
using System;
using System.Collections.Generic;

using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    #region RemoteStreamSearchChannel
    internal class RemoteStreamSearchChannel : StreamSearchChannel {
        public RemoteStreamSearchChannel( Communication<IFarmDownloadService> channel, Guid farmID, Guid searchSessionID ) {
            Channel = channel;
            FarmID = farmID;
            SearchSessionID = searchSessionID;
        }

        public StreamSearchResult ReadNext( ) {
            IFarmDownloadService proxy = Channel.GetProxy();
            // This channel is never bound, so the farm and session IDs in the request are all that
            // tie it to the search.
            AsyncOperationID operationID = proxy.StartGetNextFileStream( new NextAttachmentStreamRequest() { FarmID = FarmID, SearchSessionID = SearchSessionID } );
            AsyncOperationUtility.WaitForOperationComplete( proxy.IsOperationComplete, operationID.OperationID );
            return proxy.EndGetNextFileStream( operationID );
        }

        public void Dispose( ) {
            Channel.Dispose();
        }

        Communication<IFarmDownloadService> Channel;
        Guid FarmID;
        Guid SearchSessionID;
    }
    #endregion

    #region RemoteStreamSearchTask
    internal class RemoteStreamSearchTask : StreamSearchTask {
        public RemoteStreamSearchTask( ClientChannelProvider channelProvider, WcfEndpoint endpoint, Guid farmID, FarmObject root, List<string> substrings ) {
            ChannelProvider = channelProvider;
            Endpoint = endpoint;
            FarmID = farmID;

            using ( Communication<IFarmSearchService> communication = ChannelProvider.CreateClient<IFarmSearchService>( Endpoint ) ) {
                communication.GetProxy().BindFarm( FarmID );
                SearchSessionID = communication.GetProxy().StartStreamSearch( root, substrings );
            }
        }

        public StreamSearchChannel CreateChannel( ) {
            Communication<IFarmDownloadService> communication = ChannelProvider.CreateClient<IFarmDownloadService>( Endpoint );
            // Each call opens a new channel, so several readers may exist for one session, and
            // each holder must dispose its own.
            return new RemoteStreamSearchChannel( communication, FarmID, SearchSessionID );
        }

        public void Dispose( ) {
            using ( Communication<IFarmSearchService> communication = ChannelProvider.CreateClient<IFarmSearchService>( Endpoint ) ) {
                communication.GetProxy().RemoveSearch( SearchSessionID );
            }
        }

        // WCF API
        ClientChannelProvider ChannelProvider;
        WcfEndpoint Endpoint;

        // State
        Guid FarmID;
        Guid SearchSessionID;
    }
        #endregion
}
