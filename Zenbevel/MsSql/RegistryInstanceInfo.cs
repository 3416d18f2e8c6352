/*
 * Lists the SQL Server instances installed on this machine by reading the registry. Both the
 * 32-bit and 64-bit registry views are scanned and the results are merged by instance name. Each
 * instance key found under Instance Names\SQL supplies a version, a cluster flag and name, a
 * resolved host entry, and the network protocols enabled for it. Server starts as the local
 * machine name and is replaced by the cluster name when the instance is clustered.
 */
using System;
using System.Xml.Serialization;
using Microsoft.Win32;
using Zenbevel.Net;
using System.Collections.Generic;
using Extensions;

namespace Zenbevel.MsSql
{
    class RegistryInstanceInfo
    {
        private static string HostName()
        {
            return Environment.MachineName;
        }

        public static InstanceInfoCollection GetInstanceCollection()
        {
            // The two views are read separately because RegistryView picks which half of HKLM
            // OpenBaseKey sees; the results are then combined by Merge.
            IDictionary<String, InstanceInfo> instances32 = GetRegistryInstanceList(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32));
            IDictionary<String, InstanceInfo> instances64 = GetRegistryInstanceList(RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64));

            IDictionary<String, InstanceInfo> instances = instances32.Merge(instances64);
            List<InstanceInfo> collection = new List<InstanceInfo>();
            foreach (InstanceInfo instance in instances.Values)
            {
                collection.Add(instance);
            }
            return new InstanceInfoCollection(collection);
        }

        private static IDictionary<String, InstanceInfo> GetRegistryInstanceList(RegistryKey registry)
        {
            IDictionary<String, InstanceInfo> instances = new Dictionary<String, InstanceInfo>();

            RegistryKey root = registry.OpenSubKey("SOFTWARE");
            RegistryKey microsoft = root.OpenSubKey("Microsoft");
            RegistryKey sqlServerKey = microsoft.OpenSubKey("Microsoft SQL Server");

            // http://technet.microsoft.com/en-us/library/ms143299.aspx

            RegistryKey instancesList = sqlServerKey.OpenSubKey("Instance Names\\SQL");
            // A view with no Instance Names\SQL key adds nothing, so the dictionary comes back
            // empty.
            if (instancesList != null)
            {
                string[] instanceNames = instancesList.GetValueNames();
                foreach (string instanceName in instanceNames)
                {
                    // The value name is the instance name, for example MSSQLSERVER, and its data
                    // is the instance's own key under Microsoft SQL Server, for example
                    // MSSQL11.MSSQLSERVER.
                    string fullInstanceKeyName = instancesList.GetValue(instanceName) as string;
                    InstanceInfo instance = CreateInstanceInfo(sqlServerKey, instanceName, fullInstanceKeyName);
                    // A null result means the instance has no MSSQLServer\CurrentVersion key, so
                    // it is left out.
                    if (instance != null)
                    {
                        instances[instanceName] = instance;
                    }
                }
            }
            return instances;
        }

        private static InstanceInfo CreateInstanceInfo(RegistryKey sqlServerKey, String instanceName, String fullInstanceKeyName)
        {
            RegistryKey instanceKey = sqlServerKey.OpenSubKey(fullInstanceKeyName);
            RegistryKey sqlKeyRoot = instanceKey.OpenSubKey("MSSQLServer");
            RegistryKey sqlVersionKeyRoot = sqlKeyRoot.OpenSubKey("CurrentVersion");

            // Only instances with a CurrentVersion key are reported. The version becomes null if
            // that value is missing or is not a string.
            if (sqlVersionKeyRoot != null)
            {
                String version = sqlVersionKeyRoot.GetValue("CurrentVersion") as string;

                InstanceInfo instance = new InstanceInfo();
                instance.Version = version;
                instance.Name = instanceName;
                // This is set before GetClusterInfo, which may replace it. The host lookup below
                // must come after both steps so that it resolves the final server name.
                instance.Server = HostName();

                GetClusterInfo(instanceKey, instance);

                instance.HostEntry = HostEntryResolver.TryResolve(instance.Server);
                instance.EnabledNetworkProtocols = GetEnabledNetworkProtocols(instanceKey, instance);

                return instance;
            }

            return null;
        }

        /// <summary> Check, is ms sql server instance if cluster or not </summary>
        private static void GetClusterInfo(RegistryKey instanceKey, InstanceInfo instanceInfo)
        {
            //SOFTWARE\Microsoft\Microsoft SQL Server\MSSQL11.MSSQLSERVER\ClusterState
            //SOFTWARE\Microsoft\Microsoft SQL Server\MSSQL11.MSSQLSERVER\Cluster

            instanceInfo.IsCluster = "No";
            // IsCluster holds the text "Yes" or "No", not a bool.
            RegistryKey instanceClusterStateSubKey = instanceKey.OpenSubKey("ClusterState");
            if (instanceClusterStateSubKey != null)
            {
                // Convert.ToInt64 turns a missing value (null) into 0, so an instance with no
                // SQL_Engine_Core_Inst value counts as not clustered.
                Int64 clusterValue = Convert.ToInt64(instanceClusterStateSubKey.GetValue("SQL_Engine_Core_Inst"));
                if (clusterValue == 1)
                {
                    // instance is cluster!
                    RegistryKey instanceClusterSubKey = instanceKey.OpenSubKey("Cluster");
                    instanceInfo.Server = instanceClusterSubKey.GetValue("ClusterName") as string;
                    instanceInfo.IsCluster = "Yes";
                }
            }
        }

        private static List<SqlNetworkProtocol> GetEnabledNetworkProtocols(RegistryKey instanceKey, InstanceInfo instanceInfo)
        {
            List<SqlNetworkProtocol> enabledProtocols = new List<SqlNetworkProtocol>();
            RegistryKey instanceRootSubKey = instanceKey.OpenSubKey("MSSQLServer");
            RegistryKey superSocketNetLibSubKey = instanceRootSubKey.OpenSubKey("SuperSocketNetLib");

            // Each supported protocol is tested in the provider's order, and that order carries
            // over to the result list.
            List<SqlNetworkProtocol> supportedProtocols = SqlNetworkProtocolsProvider.GetProtocols();

            foreach (SqlNetworkProtocol protocol in supportedProtocols)
            {
                if (NetworkProtocolEnabled(superSocketNetLibSubKey, protocol))
                {
                    enabledProtocols.Add(protocol);
                }
            }

            return enabledProtocols;
        }

        /// <summary>
        /// A protocol counts as enabled only if it names a registry key, that key exists under
        /// SuperSocketNetLib, and its Enabled value is either 1 or absent. Enabled=0 gives false.
        /// </summary>
        private static Boolean NetworkProtocolEnabled(RegistryKey superSocketNetLibKey, SqlNetworkProtocol protocol)
        {
            if (!string.IsNullOrEmpty(protocol.RegistryKey))
            {
                RegistryKey protocolKey = superSocketNetLibKey.OpenSubKey(protocol.RegistryKey);
                if (protocolKey != null)
                {
                    Object flag = protocolKey.GetValue("Enabled");
                    if (flag != null)
                    {
                        if (Convert.ToInt64(flag) != 1)
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
