/*
 * Marker exception; only the implicit parameterless constructor exists, so it carries the default
 * message.
 */
using System;
using Zenbevel.Exceptions.Properties;

namespace Zenbevel.Exceptions.Console
{
    public class BrowseDatabaseException : Exception
    {
     }
}
