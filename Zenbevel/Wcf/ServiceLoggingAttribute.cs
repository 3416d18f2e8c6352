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

        /// <summary>
        /// Adds this attribute as error handler and message inspector of every endpoint of the host.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher channelDispatcher in serviceHostBase.ChannelDispatchers)
            {
                channelDispatcher.ErrorHandlers.Add(this);
                foreach (EndpointDispatcher endpointDispatcher in channelDispatcher.Endpoints)
                {
                    endpointDispatcher.DispatchRuntime.MessageInspectors.Add(this);
                }
            }
        }

        /// <summary>
        /// Adds no binding parameters.
        /// </summary>
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Accepts every service.
        /// </summary>
        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        /// <summary>
        /// Traces the action and address of an incoming call.
        /// </summary>
        public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "Call {0} to {1}", request.Headers.Action, request.Headers.To);
            return null;
        }

        /// <summary>
        /// Leaves the reply as it is.
        /// </summary>
        public void BeforeSendReply(ref Message reply, object correlationState)
        {
        }

        /// <summary>
        /// Traces the exception a call ended with; other handlers still see it.
        /// </summary>
        public bool HandleError(Exception error)
        {
            TraceSource.TraceEvent(TraceEventType.Error, 0, error.ToString());
            return false;
        }

        /// <summary>
        /// Leaves the fault to the other handlers.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
        }
    }
}
