/*
 * Attaches a set of database files under a generated name and later detaches that database. Mount
 * runs InternalDatabaseMounter through InstanceAccessor and returns a DatabaseInfo for the new
 * name. Unmount first looks the database up on a separate connection, and only when it exists does
 * it switch it to single-user and detach it. Only the instance and credentials of the passed
 * ConnectionStringBuilder are used; any database set on it is ignored.
 */
using System;
using System.IO;
using System.Data.SqlClient;
using Zenbevel.MsSql;
using Extensions;

namespace Zenbevel.MsSql
{
   internal class InternalDatabaseMounter : InstanceAction
   {
      string[] Databasefiles;
      public DatabaseInfo MountedDatabase;

      public InternalDatabaseMounter(string[] databasefiles)
      {
         Databasefiles = databasefiles;
      }
      public void Process(SqlConnection instanceConnection)
      {
         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            // The name is computed before the attach script runs, so if the attach fails the
            // exception propagates and MountedDatabase stays null.
            string databaseName = GenerateDatabaseName(Databasefiles);
            command.CommandText = ScriptBuilder.AttachDatabaseScript(databaseName, Databasefiles);
            command.ExecuteNonQuery();
            MountedDatabase = CreateDatabaseInfo(databaseName);
         }
      }

      private DatabaseInfo CreateDatabaseInfo(string databaseName)
      {
         return new DatabaseInfo() { Name = databaseName };
      }

      private static string GenerateDatabaseName(string[] databasefiles)
      {
         // Sorting a copy makes the name independent of the file order and leaves the attach order
         // (primary file first) as given.
         databasefiles = (string[])databasefiles.Clone();
         Array.Sort(databasefiles);
         string databaseNameSource = "";
         for (int i = 0; i < databasefiles.Length; i++)
         {
            string file = Path.GetFileName(databasefiles[i]);
            databaseNameSource += file;
         }
         // Example: if the concatenated file names hash to -1, X8 prints the two's-complement bits
         // and the name becomes "WSS_Content_FFFFFFFF". Only file names count, not directories, so
         // the same files in another folder give the same name.
         return string.Format("{0}_{1:X8}", "WSS_Content", databaseNameSource.GetHashCode());
      }
   }

   internal class InternalDatabaseUnmounter : InstanceAction
   {
      DatabaseInfo Database;

      public InternalDatabaseUnmounter(DatabaseInfo database)
      {
         Database = database;
      }
      public void Process(SqlConnection instanceConnection)
      {
         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            // The switch to single-user comes before the detach, and both scripts run through the
            // same command object in that order.
            command.CommandText = ScriptBuilder.SetSingleUserScript(Database);
            command.ExecuteNonQuery();
            command.CommandText = ScriptBuilder.DetachDatabaseScript(Database);
            command.ExecuteNonQuery();
         }
      }
   }

   public static class DatabaseMounter
   {
      public static DatabaseInfo Mount(ConnectionStringBuilder connectionStringBuilder, string[] databasefiles)
      {
         InternalDatabaseMounter databaseMounter = new InternalDatabaseMounter(databasefiles);
         InstanceAccessor accessor = new InstanceAccessor(
             connectionStringBuilder.GetInstanceInfo(),
             connectionStringBuilder.GetCredentials());
         accessor.ProvideAccessFor(databaseMounter);
         return databaseMounter.MountedDatabase;
      }
      public static void Unmount(ConnectionStringBuilder connectionStringBuilder, DatabaseInfo database)
      {
         // A database that is not found by name is left alone, so Unmount on an already detached
         // database does nothing. The lookup and the detach use two separate connections.
         if (DatabaseInfoProvider.GetDatabaseInfo(
             connectionStringBuilder.GetInstanceInfo(),
             database.Name,
             connectionStringBuilder.GetCredentials()) != null)
         {
            InternalDatabaseUnmounter databaseUnmounter = new InternalDatabaseUnmounter(database);
            InstanceAccessor accessor = new InstanceAccessor(
                connectionStringBuilder.GetInstanceInfo(),
                connectionStringBuilder.GetCredentials());
            accessor.ProvideAccessFor(databaseUnmounter);
         }
      }
   }
}
