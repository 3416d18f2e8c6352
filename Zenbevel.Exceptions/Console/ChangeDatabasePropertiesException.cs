/*
 * Error for changing database properties, built from a message alone or from a message plus the
 * underlying cause.
 */
using System;

namespace Zenbevel.Exceptions.Console
{
    public class ChangeDatabasePropertiesException : Exception
    {
        public ChangeDatabasePropertiesException(string message)
            : base(message)
        { }

        public ChangeDatabasePropertiesException(string message, System.Exception e)
            : base(message, e)
        { }
    }
}
