using System.Collections.Generic;

namespace Zenbevel.CommandLine.Parser {
    /// <summary>
    /// This is an interface to interact with utilities, which provides input (for instance,
    /// console input handler).
    /// </summary>
    public interface ConsoleInputConsumer {

        /// <summary>
        /// Called once for every line the input handler reads.
        /// </summary>
        void Process(List<string> args);
    }
}
