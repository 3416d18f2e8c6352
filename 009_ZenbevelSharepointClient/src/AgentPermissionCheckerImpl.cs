using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    /// <summary>
    /// Holds the logon's channel provider and endpoint; Dispose releases nothing because no channel
    /// is kept open.
    /// </summary>
    internal class AgentPermissionCheckerImpl : AgentPermissionChecker {
        public AgentPermissionCheckerImpl( ClientChannelProvider channelProvider, WcfEndpoint endpoint ) {
            ChannelProvider = channelProvider;
            Endpoint = endpoint;
        }

        public void Dispose( ) {
        }

        ClientChannelProvider ChannelProvider;
        WcfEndpoint Endpoint;
    }
}
