/*
 * Keeps credentials in memory in two separate string-keyed maps. One holds SQL credentials; the
 * other holds simple user name and password pairs, such as those for the vault folder. Each setter
 * replaces an existing entry and each getter returns null for an unknown key, so callers treat
 * null as nothing stored. Keys use the default case-sensitive string comparison, so callers must
 * normalize them the same way each time.
 */
using System;
using System.Collections.Generic;
using Zenbevel.MsSql;

namespace DataExtractor.Models
{
    /// <summary>
    /// Holds only a user name and password; it is a type of its own, declared here, not the one in
    /// System.Net.
    /// </summary>
    public class NetworkCredential
    {
        public string UserName;
        public string Password;

        public NetworkCredential(string userName, string password)
        {
            this.UserName = userName;
            this.Password = password;
        }
    }

    /// <summary>
    /// Задача этого класса - запоминать пароли для пользователя и не спрашивать их каждый раз.
    /// </summary>
    public class CredentialStorage
    {
        private Dictionary<String, Credentials> TheCredentials = new Dictionary<string, Credentials>();
        private Dictionary<String, NetworkCredential> TheNetworkCredentials = new Dictionary<string, NetworkCredential>();

        public CredentialStorage()
        {
        }

        public void ClearCredentials(String key)
        {
            if (TheCredentials.ContainsKey(key))
            {
                TheCredentials.Remove(key);
            }
        }

        /// <summary>
        /// Remove then Add makes this an overwrite; a null key throws from the dictionary.
        /// </summary>
        public void SetCredentials(String key, Credentials credentials)
        {
            if (TheCredentials.ContainsKey(key))
            {
                TheCredentials.Remove(key);
            }
            TheCredentials.Add(key, credentials);
        }

        public Credentials GetCredentials(String key)
        {
            if (TheCredentials.ContainsKey(key))
            {
                return TheCredentials[key];
            }
            else
            {
                return null;
            }
        }

        public void SetNetworkCredential(String key, NetworkCredential credential)
        {
            if (TheNetworkCredentials.ContainsKey(key))
            {
                TheNetworkCredentials.Remove(key);
            }
            TheNetworkCredentials.Add(key, credential);
        }

        public NetworkCredential GetNetworkCredentials(String key)
        {
            if (TheNetworkCredentials.ContainsKey(key))
            {
                return TheNetworkCredentials[key];
            }
            else
            {
                return null;
            }
        }
    }
}
