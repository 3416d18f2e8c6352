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

        /// <summary>
        /// Creates the endpoint called without credentials.
        /// </summary>
        /// <param name="address">The service base address.</param>
        public WcfEndpoint(Uri address)
            : this(address, null)
        {
        }

        /// <summary>
        /// Creates the endpoint called with the given credentials.
        /// </summary>
        /// <param name="address">The service base address.</param>
        /// <param name="credentials">Windows crdentials for authentication on remote host, or null.</param>
        public WcfEndpoint(Uri address, NetworkCredential credentials)
        {
            Address = address;
            Credentials = credentials;
        }

        /// <summary>
        /// Gets the service base address.
        /// </summary>
        public Uri GetEndpointAddress()
        {
            return Address;
        }

        /// <summary>
        /// Gets the credentials to call the service with, or null.
        /// </summary>
        public NetworkCredential GetEndpointCredentials()
        {
            return Credentials;
        }
    }
}
