using System;
using SvcConnectionPointManagement;

namespace Zenbevel.ArspAdSupport
{
    class Program
    {
        static void Main(string[] args)
        {
            try
            {
                SvcConnectionPointMgr management = new SvcConnectionPointMgr();
                // Only an exact, case-sensitive "unregister" as the first argument deletes;
                // anything else registers.
                if (args.Length == 0 || args[0] != "unregister")
                {
                    // there are no arguments or no keywords, or the first keyword is not related to un-registration
                    string agentLocation;
                    try
                    {
                        // Falls back to the IPv4 address only when name resolution throws, so the
                        // entry may hold either a host name or an address.
                        agentLocation = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName()).HostName;
                    }
                    catch
                    {
                        agentLocation = AgentConfiguration.GetAgentIPAddress();
                    }
                    management.CreateConnectionPoint(SvcConnectionPointMgr.SharePointAgentSCPIdentifier, System.Environment.MachineName, SvcConnectionPointMgr.SharePointAgentSCPName, agentLocation, AgentConfiguration.GetAgentPort());
                }
                else
                {
                    // one or more arguments; the first one corresponds to the un-registration keyword
                    management.DeleteConnectionPoint(System.Environment.MachineName, SvcConnectionPointMgr.SharePointAgentSCPName);
                }
            }
            catch (Exception e)
            {
                // Errors are only printed, so the process still exits normally after a failed
                // registration.
                Console.WriteLine("Registration fault: \n {0}", e.ToString());
            }
        }
    }
}
