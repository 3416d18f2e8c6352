/*
 * Builds service objects from an AgentLogon, reusing its channel provider and endpoint. The
 * GetFarm overloads ask the agent's farm control service to open a farm, either the local one or
 * one built from a content database. They wait for the farm ID and wrap it in a RemoteFarm. The
 * control channel closes before the farm object is used, and the farm opens its own channels
 * later.
 */
using System;
using System.Net;
using Zenbevel.MsSql;
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    public static class AgentServicesProvider {
        public static AgentPermissionChecker GetPermissionChecker( AgentLogon logon ) {
            // No call reaches the agent here; the checker contacts it on each check.
            return new AgentPermissionCheckerImpl( logon.GetClientChannelProvider(), logon.GetEndpoint());
        }

        /// <summary>
        /// Opens the agent's local farm under the logon's account.
        /// </summary>
        public static Farm GetFarm( AgentLogon logon ) {
            using ( Communication<IFarmControlService> communication = logon.GetClientChannelProvider().CreateClient<IFarmControlService>( logon.GetEndpoint() ) ) {
                IFarmControlService proxy = communication.GetProxy();
                Guid farmID = AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartOpenLocalFarm( EncodeCredentialPassword( logon.GetEndpoint().GetEndpointCredentials() ) ), proxy.EndOpenLocalFarm );
                return new RemoteFarm( logon.GetClientChannelProvider(), logon.GetEndpoint(), farmID );
            }
        }

        /// <summary>
        /// Opens a farm from a content database on a SQL Server instance.
        /// </summary>
        public static Farm GetFarm( AgentLogon logon, InstanceInfo instance, DatabaseInfo database, Credentials credentials ) {
            using ( Communication<IFarmControlService> communication = logon.GetClientChannelProvider().CreateClient<IFarmControlService>( logon.GetEndpoint() ) ) {
                IFarmControlService proxy = communication.GetProxy();
                // The logon endpoint's account goes first, and the instance, database and
                // credentials arguments are passed on as given.
                Guid farmID = AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartOpenContentDatabaseFarm( EncodeCredentialPassword( logon.GetEndpoint().GetEndpointCredentials() ), instance, database, credentials ), proxy.EndOpenContentDatabaseFarm );
                return new RemoteFarm( logon.GetClientChannelProvider(), logon.GetEndpoint(), farmID );
            }
        }

            /// <summary>
            /// Works like AgentLogonProvider.EncodeCredentialPassword: the password is carried over
            /// unchanged.
            /// </summary>
            static NetCredentials EncodeCredentialPassword( NetworkCredential credentials ) {
                NetCredentials encodedCredentials = new NetCredentials();
                encodedCredentials.Domain = credentials.Domain;
                encodedCredentials.User = credentials.UserName;
                encodedCredentials.Password = credentials.Password;
                return encodedCredentials;
            }       
    }
}
