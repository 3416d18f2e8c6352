/*
 * Reads and changes database properties on an instance. Each getter runs a
 * DatabasePropertyEvacuator, which parses the first column of its script's result into the
 * requested enum. Each setter runs InternalDatabasePropertySetter, which wraps the change in a
 * single-user switch and restores the earlier access mode. Every call opens its own connection
 * through InstanceAccessor.
 */
using Zenbevel.MsSql;

namespace Zenbevel.MsSql
{
   public static class DatabasePropertiesProvider
   {
      public static DatabaseStatus GetDatabaseStatus(
          InstanceInfo instance, DatabaseInfo database, Credentials credentials)
      {
         DatabasePropertyEvacuator<DatabaseStatus> evacuator =
             new DatabasePropertyEvacuator<DatabaseStatus>(database, ScriptBuilder.DatabaseStatusScript(database));
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(evacuator);
         // Value is read only after the connection has closed; a script that returns no row makes
         // the evacuator throw, so the enum's default is never returned in that case.
         return evacuator.Value;
      }

      public static DatabaseUpdateability GetDatabaseUpdateability(
          InstanceInfo instance, DatabaseInfo database, Credentials credentials)
      {
         DatabasePropertyEvacuator<DatabaseUpdateability> evacuator =
             new DatabasePropertyEvacuator<DatabaseUpdateability>(
                 database, ScriptBuilder.DatabaseUpdateabilityScript(database));
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(evacuator);
         return evacuator.Value;
      }
   }

   public static class DatabasePropertiesSetter
   {
      public static void SetDatabaseStatus(
          InstanceInfo instance, Credentials credentials, DatabaseInfo database, DatabaseStatus status)
      {
         // The change script is built from the database and the target status before connecting.
         // Note that the parameter order here puts credentials before database, unlike the
         // getters.
         InternalDatabasePropertySetter setter =
             new InternalDatabasePropertySetter(database, ScriptBuilder.SetDatabaseStatusScript(database, status));
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(setter);
      }

      public static void SetDatabaseUpdateability(
          InstanceInfo instance, Credentials credentials, DatabaseInfo database, DatabaseUpdateability updateability)
      {
         InternalDatabasePropertySetter setter =
             new InternalDatabasePropertySetter(database, ScriptBuilder.SetDatabaseUpdateabilityScript(database, updateability));
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(setter);
      }
   }
}
