/*
 * General SharePoint error; a null message yields the default Exception text.
 */
using System;

namespace Zenbevel.Exceptions.Console
{
    public class SharePointException : Exception
    {
        public SharePointException(string message = null)
            : base(message)
        { }
    }
}
