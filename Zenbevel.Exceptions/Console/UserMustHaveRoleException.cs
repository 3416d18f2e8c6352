/*
 * Signals a missing role: one constructor puts the role name into a resource message, and the
 * other takes a message and a cause.
 */
using System;
using Zenbevel.Exceptions.Properties;


namespace Zenbevel.Exceptions.Console
{
    public class UserMustHaveRoleException : Exception
    {
        public UserMustHaveRoleException(string role)
            : base(String.Format(Resources.UserMustHaveRoleMessage, role))
        { }

        public UserMustHaveRoleException(string message, Exception e)
            : base(message, e)
        { }
    }
}
