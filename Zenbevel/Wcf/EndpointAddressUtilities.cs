using System;
using System.ServiceModel;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Builds the addresses of service endpoints, the same for a service host and its clients.
    /// </summary>
    public static class EndpointAddressUtilities
    {
        /// <summary>
        /// One address per contract under the base address, named by the last segment of the
        /// contract's namespace (the interface name when it has none): base http://host:9879 and
        /// ILogonService give http://host:9879/IFarmLogonService.
        /// </summary>
        /// <param name="baseAddress">The base address of service.</param>
        /// <param name="contract">.Net interface of service contract</param>
        /// <returns>The address of service endpoint.</returns>
        public static Uri CreateEndpointUri(Uri baseAddress, Type contract)
        {
            var attribute = (ServiceContractAttribute)Attribute.GetCustomAttribute(contract, typeof(ServiceContractAttribute));
            string name = attribute != null && !string.IsNullOrEmpty(attribute.Namespace) ? attribute.Namespace.TrimEnd('/') : contract.Name;
            name = name.Substring(name.LastIndexOf('/') + 1);
            string root = baseAddress.AbsoluteUri;
            return new Uri(root.EndsWith("/") ? root + name : root + "/" + name);
        }
    }
}
