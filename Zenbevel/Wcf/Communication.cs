using System;
using System.ServiceModel;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// References to communication object and proxy which should be closed after call to service
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class Communication<T> : IDisposable
    {
        /// <summary>
        /// The proxy to generated service
        /// </summary>
        private T Proxy;
        /// <summary>
        /// The commuincation object from WCF library
        /// </summary>
        private ICommunicationObject CommunicationObject;

        /// <summary>
        /// Constructor accept proxy for service
        /// </summary>
        /// <param name="proxy">The proxy object generated for service</param>
        public Communication(T proxy)
        {
            // The proxy is kept as given; only the cast below decides whether Dispose has anything
            // to close.
            Proxy = proxy;
            // aquire Communication object to be able to manage client channel
            CommunicationObject = proxy as ICommunicationObject;
        }
        /// <summary>
        /// Gets proxy object created to perform communication wiith service.
        /// </summary>
        /// <returns>Proxy object which will be used to recieve service.</returns>
        public T GetProxy()
        {
            return Proxy;
        }

        /// <summary>
        /// Dispose proxy created to communicate with service.
        /// </summary>
        /// <remarks>Aborts comminucation channel if something go wrong.</remarks>
        public void Dispose()
        {
            // Disposing twice is harmless because the reference is cleared in the finally block.
            if (CommunicationObject == null)
                return;

            try
            {
                // Calling Close on a faulted object throws, so a faulted channel is only aborted.
                if (CommunicationObject.State != CommunicationState.Faulted)
                {
                    CommunicationObject.Close();
                }
                else
                {
                    CommunicationObject.Abort();
                }
            }
            catch(CommunicationException)
            {
                CommunicationObject.Abort();
            }
            catch(TimeoutException)
            {
                CommunicationObject.Abort();
            }
            catch(Exception)
            {
                CommunicationObject.Abort();
            }
            finally
            {
                // Clearing the reference makes every later Dispose call return early.
                CommunicationObject = null;
            }
        }
    }
}
