/*
 * Builds the agent's local HTTP address from a port stored under HKLM in the registry, falling
 * back to a fixed default port. GetCustomPort turns every lookup failure into a logged message and
 * a return value of 0, and GetAgentEndpointAddress treats 0 as "no port configured".
 */
namespace Zenbevel.Sharepoint.Agent
{
    using System;
    using System.Linq;
    using Microsoft.Win32;

    public static class AgentConfiguration
    {
        public static string GetAgentEndpointAddress()
        {
            int port = GetCustomPort();
            if (port == 0)
            {
                port = GetDefaultPort();
            }
            return string.Format("http://localhost:{0}", port);
        }

        public static int GetDefaultPort()
        {
            return 9879;
        }

        public static int GetCustomPort()
        {
            int port = 0;
            RegistryKey key = null;
            try
            {
                key = GetBaseRegistryKey().OpenSubKey(GetConfigurationKey());
                if (key == null)
                    throw new ApplicationException("Cannot open the registry agent configuration.");
                // Registry value names are case-insensitive, so the upper-cased name still matches
                // "Port".
                object value = key.GetValue(GetPortValueName().ToUpper());
                if (value == null)
                    throw new ApplicationException("Cannot receive the agent port from registry agent configuration.");
                // The unboxing cast only succeeds for a DWORD value; a string value throws
                // InvalidCastException, which the catch below absorbs, leaving port at 0.
                port = (int)value;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading the agent configuration from registry: \n {0}", e.ToString());
            }
            finally
            {
                // Runs on both success and failure, so the opened key is released even when the
                // value lookup or cast throws.
                if (key != null)
                    key.Close();
            }

            return port;
        }

        static RegistryKey GetBaseRegistryKey()
        {
            return Registry.LocalMachine;
        }

        static string GetConfigurationKey()
        {
            return "SOFTWARE\\Zenbevel\\ASPDE\\Agent";
        }

        static string GetPortValueName()
        {
            return "Port";
        }
    }
}
