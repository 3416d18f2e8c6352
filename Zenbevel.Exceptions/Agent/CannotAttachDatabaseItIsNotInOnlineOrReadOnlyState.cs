using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Agent
{
    /// <summary>
    /// Exception for case when trying to attach a database which is not included in the farm and is not online.
    /// </summary>
    [Serializable]
    public class CannotAttachDatabaseItIsNotInOnlineOrReadOnlyState : Exception
    {
        /// <summary>
        /// The default message reports that the database could not be brought online.
        /// </summary>
        public CannotAttachDatabaseItIsNotInOnlineOrReadOnlyState()
            : base(Resources.CannotAttachDatabaseItIsNotInOnlineOrReadOnlyStateMessage)
        { 
        }


        /// <summary>
        /// A caller-supplied message overrides the default state text.
        /// </summary>
        public CannotAttachDatabaseItIsNotInOnlineOrReadOnlyState(string message, Exception e) :
            base(message, e)
        { 
        
        }    
    }
}
