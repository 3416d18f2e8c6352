/*
 * Describes the client network libraries and chooses one for a connection. GetProtocols returns a
 * fixed list of eight entries, each with a library name, description, remote flag and registry
 * key. SelectMsSqlProtocol picks one entry from an instance's enabled list by a fixed order of
 * preference, and ConnectionStringBuilder puts the chosen Name into NetworkLibrary.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Zenbevel.MsSql
{
   [DataContract]
   public class SqlNetworkProtocol
   {
      [DataMember]
      public string Name
      {
         get;
         set;
      }

      [DataMember]
      public string Description
      {
         get;
         set;
      }

      [DataMember]
      public bool RemoteConnectionEnabled
      {
         get;
         set;
      }

      [DataMember]
      public string RegistryKey
      {
         get;
         set;
      }
   }

   public static class SqlNetworkProtocolsProvider
   {
      public static List<SqlNetworkProtocol> GetProtocols()
      {
         // Only the first four entries carry a registry key; the rest keep an empty string. Shared
         // Memory is the only entry marked as not usable remotely.
         return new List<SqlNetworkProtocol>()
            {
            CreateProtocol("dbnmpntw", "Named Pipes", true, "Np"),
            CreateProtocol("dbmslpcn", "Shared Memory", false, "Sm"),
            CreateProtocol("dbmssocn", "Winsock TCP/IP", true, "Tcp"),
            CreateProtocol("dbmsgnet", "VIA", true, "Via"),
            CreateProtocol("dbmsspxn", "SPX/IPX", true, ""),
            CreateProtocol("dbmsvinn", "Banyan Vines", true, ""),
            CreateProtocol("dbmsrpcn", "Multi-Protocol (Windows RPC)", true, ""),
            CreateProtocol("dbmsadsn", "Apple Talk", true, "")
            };
      }

      static private SqlNetworkProtocol CreateProtocol(
          string name,
          string description,
          bool remoteConnectionEnabled,
          string registryKey)
      {
         return new SqlNetworkProtocol()
         {
            Name = name,
            Description = description,
            RemoteConnectionEnabled = remoteConnectionEnabled,
            RegistryKey = registryKey
         };
      }

      /// <summary>
      /// Preference is judged by Name and does not depend on list order: TCP/IP, then Named Pipes,
      /// then VIA, then Shared Memory. Example: a list of Shared Memory then Named Pipes yields
      /// Named Pipes. A list holding none of those four yields its first element, and a null or
      /// empty list yields null.
      /// </summary>
      public static SqlNetworkProtocol SelectMsSqlProtocol(List<SqlNetworkProtocol> protocols)
      {
         SqlNetworkProtocol protocol = null;
         if (protocols != null && protocols.Count > 0)
         {
            //1. TCP/IP
            protocol = FindProtocol(protocols, "dbmssocn");
            if (protocol != null)
            {
               return protocol;
            }

            //2. Named Pipes
            protocol = FindProtocol(protocols, "dbnmpntw");
            if (protocol != null)
            {
               return protocol;
            }

            //3. VIA
            protocol = FindProtocol(protocols, "dbmsgnet");
            if (protocol != null)
            {
               return protocol;
            }

            //4. Shared Memory
            protocol = FindProtocol(protocols, "dbmslpcn");
            if (protocol != null)
            {
               return protocol;
            }

            //5. Any other.
            return protocols[0];
         }
         return protocol;
      }

      static private SqlNetworkProtocol FindProtocol(List<SqlNetworkProtocol> protocols, string protocolName)
      {
         foreach (SqlNetworkProtocol proto in protocols)
         {
            // The comparison is exact and case-sensitive, and when names repeat, the first match
            // wins.
            if (proto.Name == protocolName)
            {
               return proto;
            }
         }

         return null;
      }
   }
}
