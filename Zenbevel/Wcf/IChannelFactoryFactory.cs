using System;
using System.Net;
using System.ServiceModel;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// This interface encapsulates the object creation process of ChannelFactory entity.
    /// </summary>
    internal interface IChannelFactoryFactory
    {
        /// <summary>
        /// Create the concrete ChannelFactory.
        /// </summary>
        /// <typeparam name="I">.Net interface of service contract</typeparam>
        /// <param name="serviceEndpoint">The address of service endpoint.</param>
        /// <param name="bindingAttribute">attribute with configuration parameters.</param>
        /// <param name="endpointCredentials">Windows crdentials for authentication on remote host.</param>
        /// <returns>Configured Channel Factory object.</returns>
        ChannelFactory<I> Create<I>(Uri serviceEndpoint, ServiceContractBindingAttribute bindingAttribute, NetworkCredential endpointCredentials);
    }
}
