/*
 * Hold an error read from an acrocmd log: a message, a code and a line tag, optional name/value
 * details, and a chain of causes linked through Suberror.
 */
using System;
using System.Collections.Generic;

namespace Zenbevel.CommandLine
{
    public class ErrorDetail
    {
        public string Name = String.Empty;
        public string Value = String.Empty;
    }

    public class AcrocmdError
    {
        public string Message       = String.Empty;
        public string Code          = String.Empty;
        public string LineTag       = String.Empty;

        public List<ErrorDetail> ErrorDetails;
        public AcrocmdError Suberror = null;
    }
}
