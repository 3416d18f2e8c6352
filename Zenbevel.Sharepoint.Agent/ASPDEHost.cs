/*
 * Hosts the agent's WCF services in one static ServiceHost. Run reads the endpoint address from
 * AgentConfiguration, checks that it is an absolute URI, builds a MultiServiceHost over it and
 * opens it. Stop closes or aborts whatever host Run left behind and clears the field. The shared
 * AspdeHost field is the only state between the two calls, and Stop also works when no host was
 * ever created.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Zenbevel.Trace;
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;


namespace Zenbevel.Sharepoint.Agent
{
    internal static class ASPDEHost
    {
        #region Private fields

        private static TraceSource TraceSource = new TraceSource("Zenbevel.Sharepoint.Agent.ASPDEHost");
        /// <summary>
        /// Set by Run just before opening and reset to null by Stop; null means there is currently
        /// no host.
        /// </summary>
        private static ServiceHost AspdeHost = null;

        #endregion Private fields


        #region Public methods

        /// <summary>
        /// Any failure at any step is traced as Critical and then rethrown unchanged, so the caller
        /// still sees the original exception.
        /// </summary>
        public static void Run(string[] args)
        {
            using (new ActivityScopeTracer(TraceSource, "Running ASPDE hosting..."))
            {
                try
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Reading endpoint address from configuration...");
                    string endpointAddress = AgentConfiguration.GetAgentEndpointAddress();
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Endpoint address defined: {0}", endpointAddress);

                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Validating endpoint address..");
                    Uri uri;
                    if (!Uri.TryCreate(endpointAddress, UriKind.Absolute, out uri))
                        throw new InvalidArgumentException(string.Format("Invalid Uri: '{0}'", endpointAddress));

                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Creating ServiceHost object...");
                    // The host is stored before Open, so if Open throws, Stop can still find and
                    // abort it.
                    AspdeHost = new MultiServiceHost<AgentServicesProxyHost>(uri);
                    
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Opening hosting...");
                    AspdeHost.Open();
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Hosting opened. ServiceHost state: '{0}'", AspdeHost.State);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Critical, 0, ex.ToString());
                    throw;
                }
            }
        }

        public static void Stop()
        {
            using (new ActivityScopeTracer(TraceSource, "Closing ASPDE hosting..."))
            {
                // Stop may run before Run ever set the host, or after Run failed before creating
                // it.
                // A faulted host, e.g. one whose Open failed, cannot be closed, only aborted.
                if (null != AspdeHost)
                {
                    if (AspdeHost.State == CommunicationState.Faulted)
                        AspdeHost.Abort();
                    else
                        AspdeHost.Close();
                }

                // Clearing the field lets a later Run create a fresh host, because a closed or
                // aborted ServiceHost cannot be opened again.
                AspdeHost = null;

                TraceSource.TraceEvent(TraceEventType.Information, 0, "Hosting closed.");
            }
        }

        #endregion Public methods
    }
}
