using Zenbevel.Exceptions.Console;
using Zenbevel.Sharepoint.Client;

namespace DataExtractor.MainWizard
{
    public static class ErrorChecker
    {
        /// <summary>
        /// Always throws: error is the run's last error, or null when the run ended without a
        /// status.
        /// </summary>
        public static void ThrowError(DeploymentError error)
        {
            throw new SharePointException(error == null ? null : error.ErrorMessage);
        }
    }
}
