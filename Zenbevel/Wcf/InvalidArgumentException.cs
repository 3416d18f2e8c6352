using System;

namespace Zenbevel.Wcf
{
    /// <summary>
    /// Thrown when a program is given an argument it cannot use, such as an invalid address.
    /// </summary>
    public class InvalidArgumentException : ArgumentException
    {
        /// <summary>
        /// Creates the exception with the given message.
        /// </summary>
        /// <param name="message">The error message.</param>
        public InvalidArgumentException(string message)
            : base(message)
        {
        }
    }
}
