using System.Net;
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;
using Zenbevel.Sharepoint.Wcf.Services;

namespace Zenbevel.Sharepoint.Client {
    public static class AgentServicesProvider {
        public static AgentPermissionChecker GetPermissionChecker( AgentLogon logon ) {
            // The checker reuses the session endpoint obtained at logon rather than the original
            // agent address.
            return new AgentPermissionCheckerImpl( logon.GetClientChannelProvider(), logon.GetEndpoint());
        }

            /// <summary>
            /// Same field-by-field copy as AgentLogonProvider.EncodeCredentialPassword; the
            /// password is not transformed.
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
