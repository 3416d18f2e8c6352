using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using Zenbevel.Wcf.Extensions;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Hosts T at the base address with one endpoint for each [ImplementsServiceContract] of T,
    /// built with the binding and address the clients use.
    /// </summary>
    /// <typeparam name="T">service type</typeparam>
    public class MultiServiceHost<T> : ServiceHost
    {
        /// <summary>
        /// Creates the host and adds an endpoint for each contract the service implements.
        /// </summary>
        /// <param name="baseAddress">The base address of service.</param>
        public MultiServiceHost(Uri baseAddress)
            : base(typeof(T), baseAddress)
        {
            System.ServiceModel.Channels.Binding shared = null;
            bool tcp = baseAddress.Scheme == Uri.UriSchemeNetTcp;
            foreach (ImplementsServiceContractAttribute implements in typeof(T).GetCustomAttributes(typeof(ImplementsServiceContractAttribute), true))
            {
                Type contract = implements.ServiceInterfaceType;
                var bindingAttribute = (ServiceContractBindingAttribute)Attribute.GetCustomAttribute(contract, typeof(ServiceContractBindingAttribute), true);
                // Mono opens one TCP listener per endpoint: net.tcp endpoints share one binding and listen on the base address.
                if (shared == null || !tcp)
                {
                    shared = BindingFactory.CreateBinding(baseAddress, bindingAttribute);
                }
                ServiceEndpoint endpoint = AddServiceEndpoint(contract, shared,
                                                              EndpointAddressUtilities.CreateEndpointUri(baseAddress, contract));
                if (tcp)
                {
                    endpoint.ListenUri = baseAddress;
                }
                // Server half of the client's exception marshalling.
                endpoint.Behaviors.Add(new ExceptionMarshallingBehavior());
                foreach (OperationDescription op in endpoint.Contract.Operations)
                {
                    SerializerBehaviorUtilities.SetSerializerOperationBehavior(op);
                }
            }
        }
    }
}
