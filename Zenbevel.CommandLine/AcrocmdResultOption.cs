using System;
using System.Collections.Generic;

namespace Zenbevel.CommandLine
{
    /// <summary>
    /// An key/value pair read from an "option" tag of the Acrocmd log.
    /// </summary>
    internal class AcrocmdResultOption
    {
        /// <summary>
        /// Keyed by OptionName in the result dictionaries.
        /// </summary>
        public string OptionName = String.Empty;
        public List<string> Values = new List<string>();
    }
}
