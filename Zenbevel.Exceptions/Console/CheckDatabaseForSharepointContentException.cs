/*
 * Empty marker exception; built without arguments, it carries the default Exception message.
 */
using System;

namespace Zenbevel.Exceptions.Console
{
    public class CheckDatabaseForSharepointContentException : Exception
    { }
}
