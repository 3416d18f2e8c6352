/*
 * Turns an instance, an optional database and optional credentials into a SqlClient connection
 * string. Build fills a new SqlConnectionStringBuilder in fixed steps: data source, initial
 * catalog, encryption and timeout, authentication, then network library. Because each Build call
 * starts from a fresh builder, the result reflects the latest SetDatabase and SetCredentials
 * calls.
 */
using System;
using System.Data.SqlClient;
using System.Security;

namespace Zenbevel.MsSql
{
   public class ConnectionStringBuilder
   {
      InstanceInfo Instance;
      DatabaseInfo Database;
      Credentials Credentials;

      public ConnectionStringBuilder(InstanceInfo instance)
      {
         Instance = instance;
      }
      /// <summary>
      /// A null database or null credentials are not stored, so Build then omits the catalog and
      /// falls back to integrated security.
      /// </summary>
      public ConnectionStringBuilder(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
      {
         Instance = instance;
         if (database != null)
         {
            SetDatabase(database);
         }
         if (credentials != null)
         {
            SetCredentials(credentials);
         }
      }
      public ConnectionStringBuilder(InstanceInfo instance, Credentials credentials)
      {
         Instance = instance;
         if (credentials != null)
         {
            SetCredentials(credentials);
         }
      }
      public void SetDatabase(DatabaseInfo database)
      {
         Database = database;
      }
      public void SetCredentials(Credentials credentials)
      {
         this.Credentials = credentials;
      }
      public InstanceInfo GetInstanceInfo()
      {
         return Instance;
      }
      public DatabaseInfo GetDatabaseInfo()
      {
         return Database;
      }
      public Credentials GetCredentials()
      {
         return Credentials;
      }
      public string Build()
      {
         SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();
         AddInstanceParameters(sqlBuilder);
         AddDatabaseParameters(sqlBuilder);
         AddCommonParameters(sqlBuilder);
         AddCredentialsParameters(sqlBuilder);
         AddNetworkProtocol(sqlBuilder);
         return sqlBuilder.ToString();
      }

      private void AddInstanceParameters(SqlConnectionStringBuilder builder)
      {
         builder.DataSource = MakeDataSource(Instance);
      }
      private void AddDatabaseParameters(SqlConnectionStringBuilder builder)
      {
         if (Database != null)
         {
            builder.InitialCatalog = Database.Name;
         }
      }
      private void AddCredentialsParameters(SqlConnectionStringBuilder builder)
      {
         // Only SQL Server authentication puts a user and password into the string. Null
         // credentials and Windows credentials both use integrated security, and for Windows
         // credentials the identity comes from the SecurityContext scope in InstanceAccessor.
         if (Credentials != null && Credentials.GetAuthenticationMode() == AuthenticationMode.SQLServerAuthentication)
         {
            builder.UserID = Credentials.GetUser();
            builder.Password = Credentials.GetPassword();
            builder.IntegratedSecurity = false;
         }
         else
         {
            builder.IntegratedSecurity = true;
         }
      }

      private void AddCommonParameters(SqlConnectionStringBuilder builder)
      {
         // Encryption is required, and the server certificate must validate because
         // TrustServerCertificate is off.
         builder.TrustServerCertificate = false;
         builder.ConnectTimeout = 60;        //60 seconds instead of the default 15.
         builder.Encrypt = true;
      }
      private void AddNetworkProtocol(SqlConnectionStringBuilder builder)
      {
         // The protocol is picked from the instance's enabled list; a null or empty list yields
         // null, and then no NetworkLibrary is set.
         SqlNetworkProtocol protocol = SqlNetworkProtocolsProvider.SelectMsSqlProtocol(Instance.EnabledNetworkProtocols);
         // Mono's SqlClient has no NetworkLibrary (its setter throws NotImplementedException).
         if (protocol != null && Type.GetType("Mono.Runtime") == null)
         {
            builder.NetworkLibrary = protocol.Name;
         }
      }

      private string MakeDataSource(InstanceInfo instance)
      {
         string dataSource = string.Empty;
         // Example: Server "DB01" with Name "SHARE" gives "DB01\SHARE", while Name "mssqlserver"
         // in any letter case gives just "DB01", since a default instance is addressed by the
         // server alone.
         if (IsDefaultInstanceName(Instance.Name))
         {
            dataSource = string.Format("{0}", GetDataSourceInstance(Instance));
         }
         else
         {
            dataSource = string.Format(@"{0}\{1}", GetDataSourceInstance(Instance), Instance.Name);
         }
         return dataSource;
      }
      private string GetDataSourceInstance(InstanceInfo instance)
      {
         //We can't use IPAddress cause registry
         //has wrong configuration on the persons PC.
         return instance.Server;
      }

      /// <summary>
      /// The comparison uses the invariant culture and ignores case; a null name is not treated as
      /// default.
      /// </summary>
      public static bool IsDefaultInstanceName(string instanceName)
      {
         return string.Equals(instanceName, "MSSQLSERVER", StringComparison.InvariantCultureIgnoreCase);
      }
   }
}
