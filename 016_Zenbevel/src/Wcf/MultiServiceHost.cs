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
    public class MultiServiceHost<T> : ServiceHost
    {
        public MultiServiceHost(Uri baseAddress) : base(typeof(T), baseAddress)
        {
            foreach (ImplementsServiceContractAttribute implements in typeof(T).GetCustomAttributes(typeof(ImplementsServiceContractAttribute), true))
            {
                Type contract = implements.ServiceInterfaceType;
                var bindingAttribute = (ServiceContractBindingAttribute)Attribute.GetCustomAttribute(contract, typeof(ServiceContractBindingAttribute), true);
                ServiceEndpoint endpoint = AddServiceEndpoint(contract, BindingFactory.CreateBinding(baseAddress, bindingAttribute),
                                                              EndpointAddressUtilities.CreateEndpointUri(baseAddress, contract));
                // Server half of the client's exception marshalling.
                endpoint.Behaviors.Add(new ExceptionMarshallingBehavior());
                foreach (OperationDescription op in endpoint.Contract.Operations)
                    SerializerBehaviorUtilities.SetSerializerOperationBehavior(op);
            }
        }
    }
}
