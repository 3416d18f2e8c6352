/*
 * Serializable description of one SQL Server instance. Server and Name together form the data
 * source, and EnabledNetworkProtocols drives the choice of network library and may be null.
 * HostEntry is null when name resolution failed, while IsCluster and Version keep the text the
 * enumeration returned.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace Zenbevel.MsSql
{
   [DataContract]
   public class InstanceInfo
   {
      [DataMember]
      public string Server
      {
         get;
         set;
      }
      [DataMember]
      public string Name
      {
         get;
         set;
      }
      [DataMember]
      public string IsCluster
      {
         get;
         set;
      }
      [DataMember]
      public string Version
      {
         get;
         set;
      }
      [DataMember]
      public IPHostEntry HostEntry
      {
         get;
         set;
      }
      [DataMember]
      public List<SqlNetworkProtocol> EnabledNetworkProtocols
      {
         get;
         set;
      }

   }
}
