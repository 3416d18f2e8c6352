/*
 * Error carrying an optional message; null leaves the default Exception text.
 */
using System;

namespace Zenbevel.Exceptions.Console
{
    public class AcrocmdException : Exception
    {
        public AcrocmdException(string message = null)
            : base(message)
        { }
    }
}
