/*
 * Runs an InstanceAction on a freshly opened connection to one instance. ProvideAccessFor builds
 * the connection string, and for Windows credentials it wraps the work in a SecurityContext scope,
 * so that opening the connection and running the action both happen inside it. The connection is
 * disposed when the action returns or throws.
 */
using System.Data.SqlClient;
using Zenbevel.Native;
using Zenbevel.Net;
using Zenbevel.MsSql;

namespace Zenbevel.MsSql
{
   internal class InstanceAccessor
   {
      InstanceInfo Instance;
      DatabaseInfo Database;
      Credentials Credentials;

      public InstanceAccessor(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
      {
         Instance = instance;
         Database = database;
         this.Credentials = credentials;
      }
      public InstanceAccessor(InstanceInfo instance, Credentials credentials)
      {
         Instance = instance;
         this.Credentials = credentials;
      }
      public void ProvideAccessFor(InstanceAction action)
      {
         ConnectionStringBuilder connectionStringBuilder =
             Database != null ?
             new ConnectionStringBuilder(Instance, Database, Credentials)
             : new ConnectionStringBuilder(Instance, Credentials);

         // SQL Server credentials and null credentials need no SecurityContext, because
         // ConnectionStringBuilder puts SQL logins in the string and uses integrated security
         // otherwise. For Windows credentials, the logon type depends on whether the server name
         // is recognized as the local host.
         if (Credentials != null && Credentials.GetAuthenticationMode() == AuthenticationMode.WindowsAuthentication)
         {
            using (new SecurityContext(
                Credentials.GetDomain(),
                Credentials.GetUser(),
                Credentials.GetPassword(),
                HostEntry.IsLocalHost(Instance.Server) ?
                LOGON_TYPE.LOGON32_LOGON_INTERACTIVE :          // <- localhost
                LOGON_TYPE.LOGON32_LOGON_NEW_CREDENTIALS))      // <- from remote machine
            {
               Execute(connectionStringBuilder, action);
            }
         }
         else
         {
            Execute(connectionStringBuilder, action);
         }
      }

      static private void Execute(ConnectionStringBuilder connectionStringBuilder, InstanceAction action)
      {
         // Process is reached only after Open succeeds; an exception from either call propagates
         // after the connection has been disposed.
         using (SqlConnection connection = new SqlConnection(connectionStringBuilder.Build()))
         {
            connection.Open();
            action.Process(connection);
         }
      }
   }
}
