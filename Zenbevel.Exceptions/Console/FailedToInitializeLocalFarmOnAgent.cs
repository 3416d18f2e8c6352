/*
 * Wraps an exception reported by the agent as InnerException, under a fixed resource message about
 * farm initialization.
 */
using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Console
{
    public class FailedToInitializeLocalFarmOnAgent : Exception
    {
        public FailedToInitializeLocalFarmOnAgent(Exception agentException)
            : base(String.Format(Resources.FailedToInitializeLocalFarmConsoleMessage), agentException)
        { }
    }
}
