using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Agent
{
    /// <summary>
    /// Exception for case when can't find default farm connection string in the registry
    /// </summary>
    [Serializable]
    public class CannotFindDefaultConnectionStringInTheRegistry : Exception
    {
        /// <summary>
        /// Uses the localized registry lookup message.
        /// </summary>
        public CannotFindDefaultConnectionStringInTheRegistry()
            : base(Resources.CannotFindDefaultConnectionStringInTheRegistryMessage)
        {
        }

        /// <summary>
        /// The caller's message replaces the resource text entirely.
        /// </summary>
        public CannotFindDefaultConnectionStringInTheRegistry(string message, Exception e)
            : base(message, e)
        {
        }
    }
}
