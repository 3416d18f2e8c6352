/*
 * Abstract credential shape that connection building and impersonation read from. The two
 * KnownType attributes let a DataContract serializer carry either subclass wherever a Credentials
 * is declared.
 */
using System.Runtime.Serialization;

namespace Zenbevel.MsSql
{
   [KnownType(typeof(WindowsCredentials))]
   [KnownType(typeof(SqlServerCredentials))]
   [DataContract]
   public abstract class Credentials
   {
      public abstract string GetDomain();
      public abstract string GetUser();
      public abstract string GetPassword();
      public abstract AuthenticationMode GetAuthenticationMode();

   }
}
