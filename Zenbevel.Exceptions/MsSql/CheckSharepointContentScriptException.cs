/*
 * Serializable wrapper for a failed content-check script, keeping the message and the inner cause.
 */
using System;


namespace Zenbevel.Exceptions.MsSql
{
    [Serializable]
    public class CheckSharepointContentScriptException : Exception
    {

        public CheckSharepointContentScriptException(string message, Exception exception)
            :base(message,exception)
        {

        }
    }
}
