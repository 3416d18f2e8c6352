using System;

namespace Zenbevel.Wcf
{
    public class InvalidArgumentException : ArgumentException
    {
        public InvalidArgumentException(string message) : base(message) { }
    }
}
