/*
 * Mount failure error whose text comes entirely from the caller.
 */
using System;

namespace Zenbevel.Exceptions.Console
{
    public class MountAbrDatabaseException : Exception
    {
        public MountAbrDatabaseException(string message) : base(message)
        { 
        
        }
    }
}
