/*
 * Each class here is an InstanceAction whose Process gets a connection already opened by
 * InstanceAccessor, runs one query, and then either leaves its outcome in a field or throws. The
 * public providers build the action and hand it to a new InstanceAccessor for the given instance
 * and credentials. They read the action's field after ProvideAccessFor returns, so the value
 * exists only once that call has completed without throwing. Failures to connect or to run a
 * script reach the caller as exceptions; only the SharePoint check wraps its own.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Zenbevel.MsSql;
using System.Collections.Generic;
using Extensions;

namespace Zenbevel.MsSql
{
   internal class InstanceNameEvacuator : InstanceAction
   {
      private string myInstanceName;
      public string InstanceName
      {
         get { return myInstanceName; }
      }

      public void Process(SqlConnection instanceConnection)
      {
         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            command.CommandText = ScriptBuilder.GetInstanceName();
            // The scalar is turned into a string first, so an empty instance name can be mapped to
            // the default name that ConnectionStringBuilder.IsDefaultInstanceName recognizes.
            myInstanceName = command.ExecuteScalar().ToString();
            if (myInstanceName == "")       // myInstanceName may be empty for default instance
            {
               myInstanceName = "MSSQLSERVER";
            }
         }
      }
   }

   public static class InstanceNameProvider
   {
      public static string GetInstanceName(InstanceInfo instance, Credentials credentials)
      {
         InstanceNameEvacuator instanceNameEvacuator = new InstanceNameEvacuator();
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(instanceNameEvacuator);
         return instanceNameEvacuator.InstanceName;
      }
   }

   internal class ServerNameEvacuator : InstanceAction
   {
      private string myServerName;
      public string ServerName
      {
         get { return myServerName; }
      }

      public void Process(SqlConnection instanceConnection)
      {
         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            command.CommandText = ScriptBuilder.GetServerName();
            // Unlike the instance name, the server name is returned exactly as the script yields
            // it, with no default substituted.
            myServerName = command.ExecuteScalar().ToString();
         }
      }
   }

   public static class ServerNameProvider
   {
      public static string GetServerName(InstanceInfo instance, Credentials credentials)
      {
         ServerNameEvacuator serverNameEvacuator = new ServerNameEvacuator();
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(serverNameEvacuator);
         return serverNameEvacuator.ServerName;
      }
   }

   internal class CheckDatabaseForSharepointContent : InstanceAction
   {
      public bool Result;
      DatabaseInfo Database;
      public CheckDatabaseForSharepointContent(DatabaseInfo database)
      {
         Database = database;
      }

      public void Process(SqlConnection instanceConnection)
      {
         try
         {
            // A fresh list is built on each call, and each required table found as a base table is
            // removed from it, so whatever remains names the missing tables.
            List<string> necessaryTables = GetSharepointContentDatabaseTables();

            //подключиться к нужной базе
            instanceConnection.ChangeDatabase(Database.Name);

            // GetSchema("Tables") lists the tables of the database chosen by ChangeDatabase above;
            // without that switch it would describe the login's default database. The switch lasts
            // only for this connection, which InstanceAccessor disposes afterwards.
            DataTable tables = instanceConnection.GetSchema("Tables");
            foreach (DataRow row in tables.Rows)
            {
               //Ожидается одна база данных с именем - строка подключения.
               string tableCatalog = row["table_catalog"] as string;

               //Имя пользователя.
               string tableSchema = row["table_schema"] as string;

               //Имя таблицы.
               string tableName = row["table_name"] as string;
               //Тип таблицы (таблица или представление).
               string tableType = row["table_type"] as string;

               // Views are skipped even when they carry a required name. Names compare
               // case-insensitively, so "alldocs" matches "AllDocs". A second row with the same
               // name finds nothing left to remove, because IsContainTable then fails.
               if (tableType.Equals("BASE TABLE", StringComparison.OrdinalIgnoreCase) &&
                   IsContainTable(necessaryTables, tableName))
               {
                  necessaryTables.RemoveAll(table => table.Equals(tableName, StringComparison.OrdinalIgnoreCase));
               }
            }

            // Example: if five of the six tables exist as base tables, one name remains and Result
            // is false; Result is true only when all six were seen.
            Result = necessaryTables.Count == 0;

         }
         catch (Exception ex)
         {
            // Any failure, including a failed ChangeDatabase, is rethrown as
            // CheckSharepointContentScriptException with the localized message and the original
            // exception as inner.
            throw new Zenbevel.Exceptions.MsSql.CheckSharepointContentScriptException(
                Properties.Resources.CheckSharepointContentScriptFailedText, ex);
         }
      }

      private bool IsContainTable(List<string> tables, string soughtForTable)
      {
         foreach (string table in tables)
         {
            if (table.Equals(soughtForTable, StringComparison.OrdinalIgnoreCase))
            {
               return true;
            }
         }
         return false;
      }

      private List<string> GetSharepointContentDatabaseTables()
      {
         return new List<string> { "AllDocs", "AllDocVersions", "AllLinks", "AllUserData", "AllLists", "ContentTypes" };
      }
   }

   internal class CheckUserPermissionsAction : InstanceAction
   {
      public bool Result;
      string Role;

      public CheckUserPermissionsAction(string role)
      {
         Role = role;
      }

      public void Process(SqlConnection instanceConnection)
      {
         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            command.CommandText = ScriptBuilder.IsMemberOfRoleScript(Role);
            command.ExecuteNonQuery();
            using (SqlDataReader reader = command.ExecuteReader())
            {
               if (reader.Read())
               {
                  // The first column of the first row is parsed as an integer, and any non-zero
                  // value counts as membership. With no row, Result keeps its default of false; a
                  // null or non-numeric value makes int.Parse throw.
                  Result = int.Parse(reader[0].ToString()) != 0;
               }
            }
         }
      }
   }


   /// <summary>
   /// Unlike CheckUserPermissionsAction, this action reports only by throwing. It returns normally
   /// when the user is a role member and otherwise raises UserNotMappedToDatabaseRoleException
   /// naming the credential user, the database and the role.
   /// </summary>
   internal class UserRolememberChecker : InstanceAction
   {
      DatabaseInfo Database;
      Credentials Credentials;
      string Role = string.Empty;

      public UserRolememberChecker(DatabaseInfo database, Credentials credentials, string role)
      {
         Database = database;
         this.Credentials = credentials;
         Role = role;
      }


      public void Process(SqlConnection instanceConnection)
      {
         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            command.CommandText = ScriptBuilder.IsRolememberScript(Database, Role);
            using (SqlDataReader reader = command.ExecuteReader())
            {
               int roleMember = 0;
               if (reader.Read())
               {
                  int.TryParse(reader["rolemember"].ToString(), out roleMember);
               }
               // No row, a null or a non-numeric value all leave roleMember at 0, and each is treated as
               // "not a member".
               if (roleMember == 0)
               {
                  throw new Exceptions.MsSql.UserNotMappedToDatabaseRoleException(
                      Credentials.GetUser(),
                      Database.Name,
                      Role);
               }
            }
         }
      }
   }
}
