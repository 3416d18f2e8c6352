/*
 * Credentials for SQL Server authentication: a login and password, with no domain, kept in private
 * fields that the data contract serializes.
 */
using System;
using System.Runtime.Serialization;

namespace Zenbevel.MsSql
{
    [DataContract]
    class SqlServerCredentials : Credentials
    {
        [DataMember]
        private String User;
        [DataMember]
        private String Password;

        public SqlServerCredentials(String user, String password)
        {
            this.User = user;
            this.Password = password;
        }

        /// <summary>
        /// SQL logins have no domain part, so this returns null rather than an empty string.
        /// </summary>
        public override string GetDomain()
        {
            return null;
        }

        public override string GetUser()
        {
            return User;
        }

        public override string GetPassword()
        {
            return Password;
        }

        public override AuthenticationMode GetAuthenticationMode()
        {
            return AuthenticationMode.SQLServerAuthentication;
        }
    }
}
