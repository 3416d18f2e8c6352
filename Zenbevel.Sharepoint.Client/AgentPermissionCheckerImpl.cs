/*
 * Asks the agent whether an account can write to a folder, opening a new channel to the logon's
 * endpoint for each check and closing it once the answer arrives.
 */
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    internal class AgentPermissionCheckerImpl : AgentPermissionChecker {
        public AgentPermissionCheckerImpl( ClientChannelProvider channelProvider, WcfEndpoint endpoint ) {
            ChannelProvider = channelProvider;
            Endpoint = endpoint;
        }

        /// <summary>
        /// The same account both reaches the path and is checked for write access.
        /// </summary>
        public bool CheckFolderWriteAccessibility( string path, NetCredentials credentials ) {
            using ( Communication<IAgentPermissionService> communication = ChannelProvider.CreateClient<IAgentPermissionService>( Endpoint ) ) {
                IAgentPermissionService proxy = communication.GetProxy();
                // Complete sends the Start call, polls IsOperationComplete once a second and then
                // collects the boolean through the End call.
                return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartCheckFolderWriteAccessibility( path, credentials, credentials ), proxy.EndCheckFolderWriteAccessibility );
            }
        }

        /// <summary>
        /// Nothing to release, since no channel is held between calls.
        /// </summary>
        public void Dispose( ) {
        }

        ClientChannelProvider ChannelProvider;
        WcfEndpoint Endpoint;
    }
}
