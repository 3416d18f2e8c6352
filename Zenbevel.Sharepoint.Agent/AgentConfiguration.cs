/*
 * Builds the agent's HTTP endpoint address on localhost from a port stored under the local-machine
 * registry key SOFTWARE\Zenbevel\ASPDE\Agent, falling back to 9879 when that read yields 0.
 * GetCustomPort turns a missing key, a missing value or a value that is not a 32-bit integer into
 * a traced error and a result of 0. A configuration problem therefore reaches ASPDEHost as the
 * default address rather than as an exception.
 */
using System;
using Microsoft.Win32;
using System.Diagnostics;
using Zenbevel.Trace;

namespace Zenbevel.Sharepoint.Agent
{
    public static class AgentConfiguration
    {
        #region Public methods

        public static string GetAgentEndpointAddress()
        {
            string endpointAddress;
            int port;
            
            using (new ActivityScopeTracer(TraceSource, "Resolving agent host endpoint address port."))
            {
                port = GetCustomPort();
                if (0 == port)
                {
                    port = GetDefaultPort();
                    TraceSource.TraceEvent(TraceEventType.Warning, 0, "As agent host endpoint address port selected default port: {0}", port);
                }

                endpointAddress = string.Format("http://localhost:{0}", port);
            }

            return endpointAddress;
        }

        public static int GetDefaultPort()
        {
            return 9879;
        }

        public static int GetCustomPort()
        {
            int port = 0;
            
            using (new ActivityScopeTracer(TraceSource, "Reading the agent host endpoint address port from registry."))
            {
                try
                {
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Opening agent configuration registry hive...");
                    // OpenSubKey opens the key read-only and returns null when it is absent; the
                    // null is turned into an exception so the catch below handles it like any
                    // other failure.
                    RegistryKey key = GetBaseRegistryKey().OpenSubKey(GetConfigurationKey());
                    if (null == key)
                        throw new ApplicationException(string.Format("Cannot open the agent configuration registry hive: {0}.", GetConfigurationKey()));

                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Reading from registry agent hosting port...");
                    // The value is looked up as "PORT"; registry value names are case-insensitive,
                    // so a value stored as "Port" still matches.
                    object value = key.GetValue(GetPortValueName().ToUpper());
                    if (null == value)
                        throw new ApplicationException("Cannot receive the agent port from registry agent configuration.");

                    // The unboxing cast succeeds only for a DWORD value. A string or QWORD value
                    // throws InvalidCastException, port keeps its 0, and the caller falls back to
                    // the default.
                    port = (int) value;
                    TraceSource.TraceEvent(TraceEventType.Information, 0, "Agent hosting port successfully defined: {0}", port);
                }
                catch (Exception ex)
                {
                    TraceSource.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }
            }
            return port;
        }
        #endregion Public methods

        #region Private methods

        private static RegistryKey GetBaseRegistryKey()
        {
            return Registry.LocalMachine;
        }

        private static string GetConfigurationKey()
        {
            return @"SOFTWARE\Zenbevel\ASPDE\Agent";
        }
        private static string GetPortValueName()
        {
            return "Port";
        }
        #endregion Private methods

        #region Private fields

        private static TraceSource TraceSource = new TraceSource("Zenbevel.Sharepoint.Agent.AgentConfiguration");

        #endregion Private fields
    }
}
