/*
 * Creates the two Credentials subclasses behind the abstract type; a domain applies only to
 * Windows credentials, and SQL Server credentials take just a login and a password.
 */
namespace Zenbevel.MsSql
{
   public static class CredentialsFactory
   {
      public static Credentials CreateWindowsCredentials(string domain, string user, string password)
      {
         return new WindowsCredentials(domain, user, password);
      }

      public static Credentials CreateSqlServerCredentials(string user, string password)
      {
         return new SqlServerCredentials(user, password);
      }
   }

}
