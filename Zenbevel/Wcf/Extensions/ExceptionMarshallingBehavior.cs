using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace Zenbevel.Wcf.Extensions
{
    /// <summary>
    /// Service half: an exception goes back as a fault carrying its ExceptionDetail. Client half
    /// (Marshal): such a fault is thrown again as an exception of the same type, message and inner
    /// chain; a type the client cannot load or build leaves the FaultException.
    /// </summary>
    /// <remarks>The client half wraps the channel, because Mono's client throws faults before any
    /// message inspector sees them.</remarks>
    public class ExceptionMarshallingBehavior : IEndpointBehavior, IErrorHandler
    {
        /// <summary>
        /// Changes nothing on the client; the client half is <see cref="Marshal"/>.
        /// </summary>
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
        }

        /// <summary>
        /// Adds this behavior as error handler of the endpoint's channel dispatcher.
        /// </summary>
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {
            endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
        }

        /// <summary>
        /// Adds no binding parameters.
        /// </summary>
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        /// <summary>
        /// Accepts every endpoint.
        /// </summary>
        public void Validate(ServiceEndpoint endpoint)
        {
        }

        /// <summary>
        /// Leaves the exception to the other handlers.
        /// </summary>
        public bool HandleError(Exception error)
        {
            return false;
        }

        /// <summary>
        /// Turns the exception into a fault carrying its ExceptionDetail.
        /// </summary>
        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // Faults the service throws itself keep their own form.
            if (error is FaultException)
            {
                return;
            }
            var faultException = new FaultException<ExceptionDetail>(new ExceptionDetail(error), error.Message);
            fault = Message.CreateMessage(version, faultException.CreateMessageFault(), faultException.Action);
        }

        /// <summary>
        /// The channel behind a proxy that rethrows marshalled service exceptions.
        /// </summary>
        /// <typeparam name="I">contract interface type</typeparam>
        /// <param name="channel">The channel created by the channel factory.</param>
        /// <returns>The proxy used in place of the channel.</returns>
        public static I Marshal<I>(I channel)
        {
            return (I)new MarshallingProxy(typeof(I), channel).GetTransparentProxy();
        }

        /// <summary>
        /// Passes each call to the channel and turns a marshalled fault back into its exception.
        /// </summary>
        private class MarshallingProxy : RealProxy, IRemotingTypeInfo
        {
            private readonly object Channel;

            /// <summary>
            /// Creates the proxy of the contract type for the channel.
            /// </summary>
            public MarshallingProxy(Type type, object channel)
                : base(type)
            {
                Channel = channel;
            }

            /// <summary>
            /// Type name of the proxy, as remoting asks for it.
            /// </summary>
            public string TypeName { get; set; }

            /// <summary>
            /// Casts to the channel's other interfaces (ICommunicationObject, IClientChannel) pass through.
            /// </summary>
            public bool CanCastTo(Type type, object o)
            {
                return type.IsInstanceOfType(Channel);
            }

            /// <summary>
            /// Calls the channel; an exception it throws is returned in place of a result.
            /// </summary>
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                try
                {
                    return new ReturnMessage(call.MethodBase.Invoke(Channel, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (TargetInvocationException e)
                {
                    var fault = e.InnerException as FaultException<ExceptionDetail>;
                    return new ReturnMessage((fault != null ? ToException(fault.Detail) : null) ?? e.InnerException, call);
                }
            }
        }

        private static Exception ToException(ExceptionDetail detail)
        {
            if (detail == null)
            {
                return null;
            }
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(detail.Type)).FirstOrDefault(t => t != null);
            if (type == null)
            {
                return null;
            }
            Exception inner = ToException(detail.InnerException);
            var withInner = type.GetConstructor(new[] { typeof(string), typeof(Exception) });
            if (withInner != null)
            {
                return (Exception)withInner.Invoke(new object[] { detail.Message, inner });
            }
            var withMessage = type.GetConstructor(new[] { typeof(string) });
            return withMessage != null ? (Exception)withMessage.Invoke(new object[] { detail.Message }) : null;
        }
    }
}
