using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Agent
{
    /// <summary>
    /// Exception for case when attaching database which already attached 
    /// </summary>
    [Serializable]
    public class CannotAttachDatabaseAsAttached : Exception
    {
        /// <summary>
        /// The message used here comes from the web-application-without-site-collections resource,
        /// not an "already attached" text.
        /// </summary>
        public CannotAttachDatabaseAsAttached()
            : base(Resources.CannotAttachTheDatabaseWebApplicationWithoutSiteCollectionsCannotBeFound)
        { }

        /// <summary>
        /// The caller supplies both the message and the cause.
        /// </summary>
        public CannotAttachDatabaseAsAttached(string message, Exception e)
            : base(message ,e)
        { }
    }
}
