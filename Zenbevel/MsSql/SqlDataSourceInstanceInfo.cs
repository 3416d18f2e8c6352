/*
 * Discovers the SQL Server instances that SqlDataSourceEnumerator can see and turns each row of
 * its result table into an InstanceInfo, also resolving each server name through DNS.
 * EnabledNetworkProtocols is not filled here, so connections to these instances set no network
 * library.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Sql;
using System.Net.Sockets;
using Zenbevel.Net;

namespace Zenbevel.MsSql
{
   class SqlDataSourceInstanceInfo
   {
      public static InstanceInfoCollection GetInstanceCollection()
      {
         return new InstanceInfoCollection(GetInstanceList());
      }

      private static List<InstanceInfo> GetInstanceList()
      {
         SqlDataSourceEnumerator enumerator = SqlDataSourceEnumerator.Instance;
         DataTable table = enumerator.GetDataSources();
         return GetInstanceList(table);
      }

      private static List<InstanceInfo> GetInstanceList(DataTable table)
      {
         List<InstanceInfo> infoList = new List<InstanceInfo>();
         foreach (DataRow row in table.Rows)
         {
            InstanceInfo info = new InstanceInfo();
            // A default instance has an empty name column; it gets the name IsDefaultInstanceName
            // knows, as InstanceNameEvacuator does, so its data source is not "server\".
            info.Server = row["ServerName"].ToString();
            info.Name = row["InstanceName"].ToString();
            if (info.Name == "")
               info.Name = "MSSQLSERVER";
            // IsClustered and Version are copied as text; a DBNull column becomes an empty string
            // through ToString.
            info.IsCluster = row["IsClustered"].ToString();
            info.Version = row["Version"].ToString();
            // A server that fails to resolve keeps a null HostEntry instead of stopping the
            // enumeration.
            info.HostEntry = HostEntryResolver.TryResolve(info.Server);
            infoList.Add(info);
         }
         return infoList;
      }

   }
}
