using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Service behaviour that traces every incoming call and every exception a call ends with to the
    /// "Zenbevel.Wcf.Service" trace source.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceLoggingAttribute : Attribute, IServiceBehavior, IDispatchMessageInspector, IErrorHandler
    {
        private static readonly TraceSource TraceSource = new TraceSource("Zenbevel.Wcf.Service");

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                channelDispatcher.ErrorHandlers.Add(this);
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
            }
        }

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters) { }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase) { }

        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Call {0} to {1}", request.Headers.Action, request.Headers.To);
            return null;
        }

        public void BeforeSendReply(ref Message reply, object correlationState) { }

        public bool HandleError(Exception error)
        {
            TraceSource.TraceEvent(TraceEventType.Error, 0, error.ToString());
            return false;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault) { }
    }
}
