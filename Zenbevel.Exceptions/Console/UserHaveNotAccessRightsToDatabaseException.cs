using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Console
{
    public class UserHaveNotAccessRightsToDatabaseException : Exception
    {
        /// <summary>
        /// Arguments go in as database, user, role; the resource text is "User {0} has no
        /// role {2} in database {1}", so user and database are passed in that order.
        /// </summary>
        public UserHaveNotAccessRightsToDatabaseException(string databaseName, string user, string role, Exception e)
            : base(String.Format(Resources.UserHaveNotRoleInDatabase, user, databaseName, role), e) { }
    }
}
