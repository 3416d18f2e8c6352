using System;
using System.ServiceModel;

namespace Zenbevel.Wcf
{
    public static class EndpointAddressUtilities
    {
        /// <summary>
        /// One address per contract under the base address, named by the last segment of the
        /// contract's namespace (the interface name when it has none): base http://host:9879 and
        /// ILogonService give http://host:9879/IFarmLogonService.
        /// </summary>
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
