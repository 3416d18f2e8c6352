/*
 * Reports an XML log file that failed to load, putting its path into the resource message and
 * keeping the cause as InnerException.
 */
using System;

using Zenbevel.Exceptions.Properties;


namespace Zenbevel.Exceptions.CommandLine
{
    public class LoadXmlAcrocmdLogFileException : Exception
    {
        
        public LoadXmlAcrocmdLogFileException(string filePath, Exception exception)
            : base(String.Format(Resources.LoadXmlAcrocmdLogFileMessage, filePath), exception)
        {

        }
    }
}
