/*
 * Wraps three database checks, each run on its own connection through InstanceAccessor. The
 * permission check and the SharePoint check return the action's Result after the connection has
 * closed. CheckUserRoleMember returns nothing and signals a missing role membership only through
 * the exception the action throws.
 */
namespace Zenbevel.MsSql
{
   public static class DatabaseChecker
   {
      public static bool CurrentUserHasEnoughPermissions(InstanceInfo instance, Credentials credentials, string role)
      {
         CheckUserPermissionsAction checkPermissionsAction = new CheckUserPermissionsAction(role);
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(checkPermissionsAction);
         return checkPermissionsAction.Result;
      }

      public static bool CheckForSharepointContent(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
      {
         CheckDatabaseForSharepointContent contentCheck = new CheckDatabaseForSharepointContent(database);
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(contentCheck);
         return contentCheck.Result;
      }

      /// <summary>
      /// The same credentials both open the connection and name the user in the exception.
      /// </summary>
      public static void CheckUserRoleMember(InstanceInfo instance, Credentials credentials, DatabaseInfo database, string role)
      {
         UserRolememberChecker roleMemberChecker = new UserRolememberChecker(database, credentials, role);
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(roleMemberChecker);
      }
   }
}
