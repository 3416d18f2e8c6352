using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Builds the same binding for a service and its clients from the address scheme and the
    /// contract's attribute (null means buffered).
    /// </summary>
    public static class BindingFactory
    {
        /// <summary>
        /// Creates the binding for the service endpoint.
        /// </summary>
        /// <param name="serviceEndpoint">The address of service endpoint.</param>
        /// <param name="bindingAttribute">attribute with configuration parameters, or null.</param>
        /// <returns>Binding used by both the service host and its clients.</returns>
        public static Binding CreateBinding(Uri serviceEndpoint, ServiceContractBindingAttribute bindingAttribute)
        {
            TransferMode transferMode = bindingAttribute != null ? bindingAttribute.ServiceTransferMode : TransferMode.Buffered;
            bool anonymousService = bindingAttribute != null && bindingAttribute.AnonymousService;
            // Mono has neither Windows sign-in nor http sessions, so it keeps bindings without security.
            bool windowsSecurity = !anonymousService && Type.GetType("Mono.Runtime") == null;

            // net.tcp endpoints share one port, so they share one (buffered) binding: Mono cannot
            // mix transfer modes on one listener.
            if (serviceEndpoint.Scheme == Uri.UriSchemeNetTcp)
            {
                return new NetTcpBinding(SecurityMode.None)
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    MaxBufferSize = int.MaxValue,
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max
                };
            }

            // Windows message security also gives the sessions that the export and import contracts require.
            if (windowsSecurity && transferMode == TransferMode.Buffered)
            {
                WSHttpBinding sessionBinding = new WSHttpBinding(SecurityMode.Message)
                {
                    MaxReceivedMessageSize = int.MaxValue,
                    ReaderQuotas = XmlDictionaryReaderQuotas.Max
                };
                sessionBinding.Security.Message.ClientCredentialType = MessageCredentialType.Windows;
                return sessionBinding;
            }

            BasicHttpBinding binding = new BasicHttpBinding(windowsSecurity ? BasicHttpSecurityMode.TransportCredentialOnly : BasicHttpSecurityMode.None)
            {
                TransferMode = transferMode,
                MaxReceivedMessageSize = int.MaxValue,
                MaxBufferSize = int.MaxValue,
                ReaderQuotas = XmlDictionaryReaderQuotas.Max
            };
            if (windowsSecurity)
            {
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Windows;
            }
            return binding;
        }
    }
}
