/*
 * Keeps an agent logon alive by sending heartbeats to the per-logon service endpoint that
 * AgentLogonProvider.Logon obtains. Logon sends the credentials to the given endpoint, puts the
 * path the agent returns in place of the original path, and hands the resulting endpoint, with one
 * shared channel provider, to a new AgentLogon. Its constructor starts a thread that keeps asking
 * the agent how many seconds to wait before the next call, until Dispose signals the event and
 * joins the thread.
 */
using System;
using System.Net;
using System.Threading;

using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    #region AgentLogon
    public class AgentLogon : IDisposable {
        public AgentLogon(ClientChannelProvider channelProvider, WcfEndpoint wcfEndpoint) {
            ChannelProvider = channelProvider;
            WcfEndpoint = wcfEndpoint;
            HeartbeatEvent = new AutoResetEvent(false);
            // The thread is created with default settings, so it is a foreground thread and keeps
            // the process from exiting until Dispose runs.
            HeartbeatThread = new Thread(Heartbeat);
            HeartbeatThread.Start();
        }

        public ClientChannelProvider GetClientChannelProvider( ) {
            return ChannelProvider;
        }

        public WcfEndpoint GetEndpoint( ) {
            return WcfEndpoint;
        }

        public void Heartbeat( ) {
            int nextCallInSeconds = 0;
            // The first wait is zero, so the first heartbeat goes out at once; WaitOne returns
            // true only after Dispose sets the event, and that ends the loop.
            while ( !HeartbeatEvent.WaitOne( nextCallInSeconds * 1000 ) ) {
                try {
                    using ( Communication<ILogonService> communication = ChannelProvider.CreateClient<ILogonService>( WcfEndpoint ) ) {
                        Guid nextHeartbeatID = communication.GetProxy().StartGetSecondsToNextAliveRequest();
                        nextCallInSeconds = communication.GetProxy().EndGetSecondsToNextAliveRequest( nextHeartbeatID );
                    }
                } catch ( Exception ) {
                    // A failed call does not end the heartbeat: the next one goes out after the
                    // agent's usual interval, before the logon's host gives up on the client.
                    nextCallInSeconds = AgentServicesHost.GetHeartbeatSeconds();
                }
            }
        }

        public void Dispose( ) {
            HeartbeatEvent.Set();
            if ( HeartbeatThread != null ) {
                // The event is checked only between calls, so Join also waits for any heartbeat
                // call that is still in flight.
                HeartbeatThread.Join();
            }
        }

        ClientChannelProvider ChannelProvider;
        WcfEndpoint WcfEndpoint;

        AutoResetEvent HeartbeatEvent;
        Thread HeartbeatThread;
    }
    #endregion

    #region AgentLogonProvider
    public static class AgentLogonProvider {
        public static AgentLogon Logon( WcfEndpoint endpoint ) {
            using ( Communication<ILogonService> communication = ChannelProvider.CreateClient<ILogonService>( endpoint ) ) {
                Guid logonID = communication.GetProxy().StartLogon( EncodeCredentialPassword( endpoint.GetEndpointCredentials() ) );
                string logonServiceRelativePath = communication.GetProxy().EndLogon( logonID );
                UriBuilder endpointAddress = new UriBuilder( endpoint.GetEndpointAddress() );
                // Only the path is replaced, so the scheme, host and port of the given address
                // carry over, and the same credentials go with the new endpoint.
                endpointAddress.Path = logonServiceRelativePath;
                WcfEndpoint logonServiceEndpoint = new WcfEndpoint( endpointAddress.Uri, endpoint.GetEndpointCredentials() );
                return new AgentLogon( ChannelProvider, logonServiceEndpoint );
            }
        }

        /// <summary>
        /// Copies the domain, user name and password unchanged into the service's credential type.
        /// </summary>
        public static NetCredentials EncodeCredentialPassword( NetworkCredential credentials ) {
            NetCredentials encodedCredentials = new NetCredentials();
            encodedCredentials.Domain = credentials.Domain;
            encodedCredentials.User = credentials.UserName;
            encodedCredentials.Password = credentials.Password;
            return encodedCredentials;
        }

        /// <summary>
        /// One provider for the process: every AgentLogon, and every channel opened through one,
        /// uses this instance.
        /// </summary>
        static ClientChannelProvider ChannelProvider = new ClientChannelProvider();
    }
    #endregion
}
