using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Agent
{
    /// <summary>
    /// Exception for case when trying to attach a database while current user is not SharePoint administrator.
    /// </summary>
    [Serializable]
    public class CannotAttachDatabaseCurrentUserIsNotSharepointAdministrator : Exception
    {
        /// <summary>
        /// Uses the localized attach-time administrator message.
        /// </summary>
        public CannotAttachDatabaseCurrentUserIsNotSharepointAdministrator()
            : base(Resources.CannotAttachDatabaseCurrentUserIsNotSharepointAdministratorMessage)
        { 
        }

        /// <summary>
        /// The caller supplies both the message and the cause; no resource text is used.
        /// </summary>
        public CannotAttachDatabaseCurrentUserIsNotSharepointAdministrator(string message, Exception e) :
            base(message, e)
        { 
        
        }    
    }
}
