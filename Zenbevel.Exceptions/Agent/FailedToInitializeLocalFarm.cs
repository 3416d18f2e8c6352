/*
 * Signals that a farm could not be obtained from a connection string; two constructors use the
 * resource message, and one takes the caller's own message.
 */
using System;
using System.Linq;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Agent
{
    /// <summary>
    /// Exception for case when can't get farm from connection string
    /// </summary>
    [Serializable]
    public class FailedToInitializeLocalFarm : Exception
    {
        public FailedToInitializeLocalFarm()
            : base(Resources.FailedToInitializeLocalFarmMessage)
        { 
        }

        /// <summary>
        /// Keeps the resource message and records the cause as InnerException.
        /// </summary>
        public FailedToInitializeLocalFarm(Exception e)
            : base(Resources.FailedToInitializeLocalFarmMessage, e)
        { 
        }
        public FailedToInitializeLocalFarm(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
