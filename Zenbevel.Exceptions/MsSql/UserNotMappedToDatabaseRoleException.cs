/*
 * Serializable error for a user lacking a database role, with an optional inner cause.
 */
using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.MsSql
{
    [Serializable]
    public class UserNotMappedToDatabaseRoleException : Exception
    {
        /// <summary>
        /// Format arguments go in as user, role, database, so {1} is the role and {2} the database.
        /// </summary>
        public UserNotMappedToDatabaseRoleException(string user, string database, string role)
            : base(String.Format(Resources.UserNotRoleMember, user, role, database))
        {

        }

        public UserNotMappedToDatabaseRoleException(string user, string database, string role, Exception e)
            : base(String.Format(Resources.UserNotRoleMember, user, role, database), e)
        {

        }
    }
}
