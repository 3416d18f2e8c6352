using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Console
{
    public class UserHaveNotAccessRightsToDatabaseException : Exception
    {
        /// <summary>
        /// Arguments go in as database, user, role, matching the resource text "User {0} has no
        /// role {2} in database {1}".
        /// </summary>
        public UserHaveNotAccessRightsToDatabaseException(string databaseName, string user, string role, Exception e)
            : base(String.Format(Resources.UserHaveNotRoleInDatabase, databaseName, user, role), e) { }
    }
}
