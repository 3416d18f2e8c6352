/*
 * Access-denied error; with no message, the base Exception supplies its default text.
 */
using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Console
{
    public class AccessDeniedException : Exception
    {
        public AccessDeniedException(string message = null)
            : base(message)
        { }
    }
}
