using System;
using System.ServiceModel;
using System.Net;
using System.ServiceModel.Channels;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Implements creation of channel factories used for client to service communication.
    /// </summary>
    /// <remarks>Implements pattern Factory</remarks>
    internal class ChannelFactoryFactory : IChannelFactoryFactory
    {
        #region IChannelFactoryFactory Members

        /// <summary>
        /// Create the concrete ChannelFactory.
        /// </summary>
        /// <typeparam name="I">.Net interface of service contract</typeparam>
        /// <param name="serviceEndpoint">The address of service endpoint.</param>
        /// <param name="bindingAttribute">attribute with configuration parameters.</param>
        /// <param name="endpointCredentials">Windows crdentials for authentication on remote host.</param>
        /// <returns>Configured Channel Factory object.</returns>
        public ChannelFactory<I> Create<I>(Uri serviceEndpoint, ServiceContractBindingAttribute bindingAttribute, NetworkCredential endpointCredentials)
        {
            EndpointAddress address;
            // The identity string is built only for calls that carry credentials.
            string credentialsUpn = "";

            credentialsUpn += "055E0518_EC2E_42F3_82D8_8279CA9FE1E3";
            credentialsUpn += "@";
            credentialsUpn += "91E720C1_6CF9_4B0C_8F87_18EBCCC6C5FD";

            // With credentials, the address carries a UPN identity that the service is expected to
            // present; without them, no identity is set.
            if (endpointCredentials != null)
            {
                address = new EndpointAddress(serviceEndpoint,
                                              EndpointIdentity.CreateUpnIdentity(credentialsUpn),
                                              new AddressHeader[0]);
            }
            else
            {
                address = new EndpointAddress(serviceEndpoint,
                                              new AddressHeader[0]);
            }

            // The binding is chosen from the address and the contract attribute, which may be null
            // when the interface has none.
            return new ChannelFactory<I>(BindingFactory.CreateBinding(serviceEndpoint, bindingAttribute), address);
        }

        #endregion
    }
}
