/*
 * Tests whether an instance accepts a connection. The action does nothing, so success means Open
 * succeeded, and a failure surfaces as the exception from opening. Without credentials, the
 * connection uses integrated security under the current identity.
 */
namespace Zenbevel.MsSql
{
   internal class InstanceAccessChecker : InstanceAction
   {
      public void Process(System.Data.SqlClient.SqlConnection instanceConnection)
      {
      }
   }

   public static class InstanceCredentialsChecker
   {
      public static void Check(InstanceInfo instance)
      {
         InstanceAccessor accessor = new InstanceAccessor(instance, null);
         accessor.ProvideAccessFor(new InstanceAccessChecker());
      }

      public static void Check(InstanceInfo instance, Credentials credentials)
      {
         InstanceAccessor accessor = new InstanceAccessor(instance, credentials);
         accessor.ProvideAccessFor(new InstanceAccessChecker());
      }
   }

}
