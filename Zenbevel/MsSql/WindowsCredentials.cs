/*
 * Credentials for Windows authentication: a domain, user, and password, kept in private fields
 * that the data contract serializes, with the authentication mode always WindowsAuthentication.
 */
using System;
using System.Runtime.Serialization;

namespace Zenbevel.MsSql
{
    [DataContract]
    class WindowsCredentials : Credentials
    {
        [DataMember]
        private String Domain;
        [DataMember]
        private String User;
        [DataMember]
        private String Password; 

        public WindowsCredentials(String domain, String user, String password)
        {
            this.Domain = domain;
            this.User = user;
            this.Password = password;
        }

        /// <summary>
        /// Returns the domain exactly as it was given, which may be null or empty.
        /// </summary>
        public override string GetDomain()
        {
            return Domain;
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
            return AuthenticationMode.WindowsAuthentication;
        }
    }
}
