/*
 * Serializable error for bad credentials during a write-access check.
 */
using System;


namespace Zenbevel.Exceptions.Security
{
    [Serializable]
    public class IncorrectCredentialsCheckingWriteAccessibilityException : Exception
    {

        public IncorrectCredentialsCheckingWriteAccessibilityException(string message, Exception e)
            : base(message, e) 
        { 
        }
        /// <summary>
        /// Reuses the inner exception's message; a null argument throws NullReferenceException
        /// here.
        /// </summary>
        public IncorrectCredentialsCheckingWriteAccessibilityException(Exception e)
            : base(e.Message, e)
        {
        }
    }
}
