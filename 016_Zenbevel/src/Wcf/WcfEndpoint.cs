using System;
using System.Net;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// A service base address and the Windows credentials (or null) to call it with; the Uri is
    /// kept exactly as given.
    /// </summary>
    public class WcfEndpoint
    {
        private readonly Uri Address;
        private readonly NetworkCredential Credentials;

        public WcfEndpoint(Uri address) : this(address, null) { }

        public WcfEndpoint(Uri address, NetworkCredential credentials)
        {
            Address = address;
            Credentials = credentials;
        }

        public Uri GetEndpointAddress() { return Address; }

        public NetworkCredential GetEndpointCredentials() { return Credentials; }
    }
}
