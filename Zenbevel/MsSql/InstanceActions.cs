using System;
using System.Data.SqlClient;
using Zenbevel.Exceptions.MsSql;
using Zenbevel.MsSql;

namespace Zenbevel.MsSql
{
   /// <summary>
   /// Reads one value and parses it by name into the enum Property, so the script must return text
   /// that matches a member of Property (or its number).
   /// </summary>
   internal class DatabasePropertyEvacuator<Property> : InstanceAction
   {
      public Property Value;
      DatabaseInfo Database;
      string SqlScript = string.Empty;

      public DatabasePropertyEvacuator(DatabaseInfo database, string sqlScript)
      {
         Database = database;
         SqlScript = sqlScript;
      }

      public void Process(SqlConnection instanceConnection)
      {
         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            command.CommandText = SqlScript;
            using (SqlDataReader reader = command.ExecuteReader())
            {
               if (reader.Read())
               {
                  // Enum.Parse throws ArgumentException when the text matches no member; that is
                  // not caught here.
                  Value = (Property)Enum.Parse(typeof(Property), reader[0].ToString());
               }
               else
               {
                  throw new ApplicationException(
                      string.Format("Cannot receive database property '{0}'", typeof(Property)));
               }
            }
         }
      }
   }

   /// <summary>
   /// Order: read the current user access, switch to single user, run the change, then put back the
   /// earlier access mode unless it was Default, also when the change fails.
   /// </summary>
   internal class InternalDatabasePropertySetter : InstanceAction
   {
      DatabaseInfo Database;
      string SqlScript = string.Empty;

      public InternalDatabasePropertySetter(DatabaseInfo database, string sqlScript)
      {
         Database = database;
         SqlScript = sqlScript;
      }
      public void Process(SqlConnection instanceConnection)
      {
         DatabasePropertyEvacuator<DatabaseUserAccess> access =
             new DatabasePropertyEvacuator<DatabaseUserAccess>(Database, ScriptBuilder.DatabaseUserAccessScript(Database));
         // Read before the single-user switch so the original mode is not lost.
         access.Process(instanceConnection);

         using (SqlCommand command = instanceConnection.CreateCommand())
         {
            command.CommandText = ScriptBuilder.SetSingleUserScript(Database);
            command.ExecuteNonQuery();

            try
            {
               command.CommandText = SqlScript;
               command.ExecuteNonQuery();
            }
            finally
            {
               // The saved mode is put back even when SqlScript fails. When it is Default, the
               // database is left in the state SqlScript and the single-user switch produced.
               if (access.Value != DatabaseUserAccess.Default)
               {
                  command.CommandText = ScriptBuilder.SetDatabaseUserAccessScript(Database, access.Value);
                  command.ExecuteNonQuery();
               }
            }
         }
      }
   }
}
