using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Agent
{
    /// <summary>
    /// Exception for case when trying to open the farm while current user is not SharePoint administrator.
    /// </summary>
    [Serializable]
    public class CannotOpenFarmCurrentUserIsNotSharepointAdministrator : Exception
    {
        /// <summary>
        /// Uses the localized farm-open administrator message.
        /// </summary>
        public CannotOpenFarmCurrentUserIsNotSharepointAdministrator()
            : base(Resources.CannotOpenFarmCurrentUserIsNotSharepointAdministratorMessage)
        { 
        }

        /// <summary>
        /// The caller's message replaces the resource text entirely.
        /// </summary>
        public CannotOpenFarmCurrentUserIsNotSharepointAdministrator(string message, Exception e) :
            base(message, e)
        { 
        
        }    
    }
}
