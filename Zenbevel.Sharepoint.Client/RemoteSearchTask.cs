/*
 * Starts a substring search under a farm object on the agent and reads its results back in
 * batches. Every call opens a short-lived search channel. Only the constructor binds one to the
 * farm; after that the session ID alone names the search.
 */
using System;
using System.Collections.Generic;

using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    /// <summary>
    /// The search runs on the agent; this object only keeps the session ID needed to read and
    /// remove it.
    /// </summary>
    internal class RemoteSearchTask : SearchTask {
        public RemoteSearchTask( ClientChannelProvider channelProvider, WcfEndpoint endpoint, Guid farmID, FarmObject root, List<string> substrings ) {
            ChannelProvider = channelProvider;
            Endpoint = endpoint;
            FarmID = farmID;

            using ( Communication<IFarmSearchService> communication = ChannelProvider.CreateClient<IFarmSearchService>( Endpoint ) ) {
                communication.GetProxy().BindFarm( FarmID );
                // The bind comes first on this same channel, because the search is started over
                // the bound channel.
                SearchSessionID = communication.GetProxy().StartSearch( root, substrings );
            }
        }

        public List<SearchResult> ReadResults( Int32 count, TimeSpan quantum ) {
            using ( Communication<IFarmSearchService> communication = ChannelProvider.CreateClient<IFarmSearchService>( Endpoint ) ) {
                IFarmSearchService proxy = communication.GetProxy();
                // The count and time span go to the agent together with the session ID, and the
                // agent decides what each batch holds.
                return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartReadSearchResults( count, quantum, SearchSessionID ), proxy.EndReadSearchResults );
            }
        }

        public void Dispose() {
            using ( Communication<IFarmSearchService> communication = ChannelProvider.CreateClient<IFarmSearchService>( Endpoint ) ) {
                // RemoveSearch is one direct call, with no polling through AsyncOperationUtility.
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
}
