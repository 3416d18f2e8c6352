/*
 * Serializable error about attaching a database for upgrade, always built from a caller's message
 * and an inner cause.
 */
using System;

namespace Zenbevel.Exceptions.Agent
{
    [Serializable]
    public class CannotAttachDatabaseAsUnattachedUpgradeException : Exception 
    {
        public CannotAttachDatabaseAsUnattachedUpgradeException(string message, Exception e) :
            base(message, e)
        { 
        }
    }
}
