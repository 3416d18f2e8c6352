/*
 * Lists the databases of an instance through the connection's schema collection and finds one of
 * them by name. DatabaseInfoProvider runs the evacuator through InstanceAccessor and reads its
 * Databases field afterwards. GetDatabaseInfo builds on that list, so each lookup opens a new
 * connection and reads the full list again.
 */
using System;
using System.Data;
using Zenbevel.MsSql;
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Zenbevel.MsSql
{
   internal class DatabaseInfoCollectionEvacuator : InstanceAction
   {
      public DatabaseInfoCollection Databases;

      public void Process(SqlConnection instanceConnection)
      {
         DataTable databasesTable;
         try
         {
            // Only one retry is made; if the second GetSchema call also fails, its exception
            // leaves Process and Databases stays unset.
            databasesTable = instanceConnection.GetSchema("Databases");
         }
         catch (Exception)
         {
            //it can be used, cause sometime it work & sometime it don't 
            //there is an exception about not defined table.
            databasesTable = instanceConnection.GetSchema("Databases");
         }
         Databases = GetDatabaseCollection(databasesTable);
      }

      private DatabaseInfoCollection GetDatabaseCollection(DataTable databasesTable)
      {
         List<DatabaseInfo> databases = new List<DatabaseInfo>();
         foreach (DataRow row in databasesTable.Rows)
         {
            DatabaseInfo database = new DatabaseInfo();
            // Each row's database_name column becomes one DatabaseInfo, kept in the order the
            // schema table returns them.
            database.Name = row["database_name"].ToString();
            databases.Add(database);
         }
         return new DatabaseInfoCollection(databases);
      }
   }

   public static class DatabaseInfoProvider
   {
      public static DatabaseInfoCollection GetDatabaseInfoCollection(InstanceInfo instance, Credentials credentials)
      {
         DatabaseInfoCollectionEvacuator evacuator = new DatabaseInfoCollectionEvacuator();
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(evacuator);
         return evacuator.Databases;
      }
      public static DatabaseInfo GetDatabaseInfo(InstanceInfo instance, string databaseName, Credentials credentials)
      {
         DatabaseInfoCollection databaseCollection = GetDatabaseInfoCollection(instance, credentials);
         foreach (DatabaseInfo info in databaseCollection)
         {
            // Names match case-insensitively; when nothing matches, null is returned, which
            // Unmount treats as "not attached".
            if (info.Name.Equals(databaseName, StringComparison.InvariantCultureIgnoreCase))
            {
               return info;
            }
         }
         return null;
      }

   }
}
