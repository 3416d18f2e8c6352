/*
 * Finds the agent's network address and listening port. The port is read from a value under the
 * agent's configuration key in the local machine registry, and 9879 is used when that read gives
 * 0. GetCustomPort catches registry errors, prints them to the console and returns 0 instead of
 * throwing.
 */
using System;
using Microsoft.Win32;

namespace Zenbevel.ArspAdSupport
{
    public static class AgentConfiguration
    {
        public static string GetAgentIPAddress()
        {
            System.Net.IPHostEntry host = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
            // Returns the first IPv4 address in the host's list and skips IPv6 entries; with no
            // IPv4 address it returns an empty string.
            foreach (System.Net.IPAddress ip in host.AddressList)
            {
                if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
            return "";
        }

        public static string GetAgentPort()
        {
            // A failed registry read and a stored 0 both lead to the default port.
            int port = GetCustomPort();
            /* If no port has been specified in the configuration file, the default one must be used. */
            if (port == 0)
                port = GetDefaultPort();
            return port.ToString();
        }

        /* Gets the default port */
        public static int GetDefaultPort()
        {
            return 9879;
        }

        /* port specified in the configuration file, otherwise 0 */
        public static int GetCustomPort()
        {
            int port = 0;
            RegistryKey confKey = null;
            try
            {
                confKey = GetBaseRegistryKey().OpenSubKey(GetConfigurationKey());
                if (confKey == null)
                {
                    throw new ApplicationException("Cannot open the registry agent configuration.");
                }
                // The name is looked up upper-cased, as "PORT"; registry value names are
                // case-insensitive.
                Object portValue = confKey.GetValue(GetPortValueName().ToUpper());
                if (portValue == null)
                {
                    throw new ApplicationException("Cannot receive the agent port from registry agent configuration.");
                }
                // The cast works only for a DWORD value boxed as int; a string value throws
                // InvalidCastException, which the catch turns into port 0.
                port = (int)portValue;
            }
            catch (Exception e)
            {
                Console.WriteLine("Error reading the agent configuration from registry: \n {0}", e.ToString());
            }
            finally
            {
                // Closing in finally frees the key handle on every path, including the two thrown
                // ApplicationException cases.
                if (confKey != null)
                    confKey.Close();
            }
            return port;
        }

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
    }
}
