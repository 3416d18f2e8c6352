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
        public static Binding CreateBinding(Uri serviceEndpoint, ServiceContractBindingAttribute bindingAttribute)
        {
            TransferMode transferMode = bindingAttribute != null ? bindingAttribute.ServiceTransferMode : TransferMode.Buffered;
            // No message security: Windows authentication and http sessions are not available under
            // Mono; net.tcp keeps the per-session service instances. Its endpoints share one port,
            // so they share one (buffered) binding: Mono cannot mix transfer modes on one listener.
            if (serviceEndpoint.Scheme == Uri.UriSchemeNetTcp)
                return new NetTcpBinding(SecurityMode.None) { MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
            return new BasicHttpBinding { TransferMode = transferMode, MaxReceivedMessageSize = int.MaxValue, MaxBufferSize = int.MaxValue, ReaderQuotas = XmlDictionaryReaderQuotas.Max };
        }
    }
}
