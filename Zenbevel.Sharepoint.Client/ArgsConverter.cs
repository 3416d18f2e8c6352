/*
 * Turns deployment event arguments into client-side status and error objects. EnumConverter maps
 * the status or error-type enum to its client counterpart, and the other fields are copied
 * unchanged. A null argument gives null.
 */
using System;
using System.Text;
using Zenbevel.Sharepoint.Deployment;
using Zenbevel.Sharepoint.Common;
using Zenbevel.Sharepoint;
using Zenbevel.Sharepoint.Client;

namespace Zenbevel.Sharepoint.Client
{
    internal static class ArgsConverter
    {
        public static DeploymentStatus Convert(DeploymentEventArgs e)
        {
            if (e != null)
                return new DeploymentStatus(EnumConverter.Convert<Zenbevel.Sharepoint.Deployment.DeploymentStatus, DeploymentStatusType>(e.Status), e.ObjectsProcessed, e.ObjectsTotal, e.TempDirectoryPath);
            return null;
        }

        public static DeploymentError Convert(DeploymentErrorEventArgs e)
        {
            if (e != null)
                return new DeploymentError(EnumConverter.Convert<Zenbevel.Sharepoint.Deployment.DeploymentErrorType, DeploymentErrorType>(e.ErrorType), e.ErrorMessage, e.Recommendation);
            return null;
        }
    }
}
