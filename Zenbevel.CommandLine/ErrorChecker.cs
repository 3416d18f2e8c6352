/*
 * Turns an AcrocmdError chain into an exception. The messages of the error and of each suberror
 * are joined, one per line. The exception is an AccessDeniedException when any error in the chain
 * has code 262164, and an AcrocmdException otherwise.
 */
using System;
using Zenbevel.Exceptions.Console;

namespace Zenbevel.CommandLine
{
    public class ErrorChecker
    {
        public static void ThrowIfAcrocmdError(AcrocmdError error)
        {
            // A null error means success and returns without throwing.
            if (error != null)
            {
                String errorMsg = "";
                AcrocmdError e = error;
                while (e != null)
                {
                    errorMsg += e.Message;
                    errorMsg += "\r\n";
                    e = e.Suberror;
                }
                if (HasAccessDeniedCode(error))
                {
                    throw new AccessDeniedException(errorMsg);
                }
                else
                {
                    throw new AcrocmdException(errorMsg);
                }
            }
        }

        public static Boolean HasAccessDeniedCode(AcrocmdError error)
        {
            String ACCESS_DENIED_CODE = "262164";
            // The code is compared as an exact string; the check then moves down the Suberror
            // chain until a match or the end.
            if (error.Code == ACCESS_DENIED_CODE)
            {
                return true;
            }
            if (error.Suberror != null)
            {
                return HasAccessDeniedCode(error.Suberror);
            }
            return false;
        }
    }
}
