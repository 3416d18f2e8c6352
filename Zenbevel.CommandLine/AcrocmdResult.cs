namespace Zenbevel.CommandLine
{
    /// <summary>
    /// Common base of the parsed tool logs; each result declares its own options and error.
    /// </summary>
    internal abstract class AcrocmdResult
    {
    }
}
