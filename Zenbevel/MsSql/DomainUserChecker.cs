/*
 * Reports whether a login exists on an instance: Process lists the server's logins through the
 * GetUsersInfoScript query, UserConsumer turns the rows into records, and IsExist records whether
 * any login equals the domain-qualified name. IsExist only means something after Process has run.
 */
using System;
using System.Data.SqlClient;

namespace Zenbevel.MsSql
{
    class DomainUserChecker : InstanceAction
    {
        string Domain = string.Empty;
        string User = string.Empty;
        /// <summary>
        /// Stays false until Process runs, and is overwritten on each run.
        /// </summary>
        public bool IsExist = false;

        public DomainUserChecker(string domain, string user)
        {
            Domain = domain;
            User = user;
        }

        public void Process(SqlConnection instanceConnection)
        {
            using (SqlCommand cmd = instanceConnection.CreateCommand())
            {
                cmd.CommandText = ScriptBuilder.GetUsersInfoScript();
                using (SqlDataReader sqlData = cmd.ExecuteReader())
                {
                    UserConsumer userConsumer = new UserConsumer();
                    userConsumer.ConsumeSqlUsersData(sqlData);
                    string login = GetLogin(Domain, User);
                    IsExist = userConsumer.GetUsers().Find(x => x.Login.Equals(login,StringComparison.InvariantCultureIgnoreCase)) != null;
                }
            }
        }

        private string GetLogin(string domain, string user)
        {
            if (!string.IsNullOrEmpty(domain))
            {
                return string.Format("{0}\\{1}", domain, user);
            }
            return user;
        }
    }
}
