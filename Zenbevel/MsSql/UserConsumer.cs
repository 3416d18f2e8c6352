/*
 * Reads login rows from the GetUsersInfoScript query into User records and keeps them in a list
 * that is returned as-is. The list grows with each call and is never cleared.
 */
using System.Data.SqlClient;
using System.Collections.Generic;

namespace Zenbevel.MsSql
{
    class UserConsumer
    {
        public class User
        {
            public string Urn = string.Empty;
            
            public string Login = string.Empty;

            public int LoginType = 0;

            public bool IsDisabled = false;
        };

        List<User> UserList = new List<User>();

        public void ConsumeSqlUsersData(SqlDataReader sqlData)
        {
            while (sqlData.Read())
            {
                User user = new User();
                user.Urn = sqlData["Urn"].ToString();
                user.Login = sqlData["Name"].ToString();
                user.LoginType = 0;
                // A NULL LoginType comes through as empty text and fails the parse, which leaves
                // 0.
                int.TryParse(sqlData["LoginType"].ToString(), out user.LoginType);
                user.IsDisabled = false;
                // A bit column gives "True" or "False", which bool.TryParse reads. A NULL gives
                // empty text, and a failed parse leaves false.
                bool.TryParse(sqlData["IsDisabled"].ToString(), out user.IsDisabled);
                UserList.Add(user);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so changes the caller makes show up here too.
        /// </summary>
        public List<User> GetUsers()
        {
            return UserList;
        }
    };
}
