/*
 * Error about getting a farm, carrying only the caller's message.
 */
using System;

namespace Zenbevel.Exceptions.Console
{
    public class GetFarmException : Exception
    {
        public GetFarmException(string message) : base(message)
        { 
        
        }
    }
}
