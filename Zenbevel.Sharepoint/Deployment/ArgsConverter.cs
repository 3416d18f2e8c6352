using System;
using Zenbevel.Sharepoint.Common;
using Microsoft.SharePoint.Deployment;

namespace Zenbevel.Sharepoint.Deployment
{
  /// <summary>
  /// Converts SPDeploymentEventArgs to <see cref="DeploymentEventArgs">SP3M event 
  /// arguments</see>.
  /// </summary>
  internal static class ArgsConverter
  {
    /// <summary>
    /// Converts <see cref="SPDeploymentEventArgs">SP event agruments</see> to 
    /// <see cref="DeploymentEventArgs">SP3M event arguments</see> and containes as much information
    /// as in original event argument.
    /// event arguments.
    /// </summary>
    /// <param name="e">Native <see cref="SPDeploymentEventArgs">event agruments</see> to convert from.</param>
    /// <returns>SP3M <see cref="SP3M.SPImportEventArgs">event agruments</see>.</returns>
    public static DeploymentEventArgs Convert(SPDeploymentEventArgs e)
    {
      // Statuses are mapped by EnumConverter, which depends on the two enums lining up.
      return new DeploymentEventArgs(
        EnumConverter.Convert<SPDeploymentStatus, DeploymentStatus>(e.Status),
        e.ObjectsProcessed,
        e.ObjectsTotal,
        e.TempDirectoryPath);
    }

    /// <summary>
    /// Converts <see cref="SPDeploymentErrorEventArgs">SP event agruments</see> to 
    /// <see cref="DeploymentEventArgs">SP3M event arguments</see> and containes as much information
    /// as in original event argument.
    /// event arguments.
    /// </summary>
    /// <param name="e">Native <see cref="SPDeploymentErrorEventArgs">event agruments</see> to convert from.</param>
    /// <returns>SP3M <see cref="SP3M.SPImportEventArgs">event agruments</see>.</returns>
    public static DeploymentErrorEventArgs Convert(SPDeploymentErrorEventArgs e)
    {
      // The error type is mapped the same way; the message and recommendation are passed through
      // unchanged.
      return new DeploymentErrorEventArgs(
        EnumConverter.Convert<SPDeploymentErrorType, DeploymentErrorType>(e.ErrorType),
        e.ErrorMessage,
        e.Recommendation);
    }

    /// <summary>
    /// Converts <see cref="Microsoft.SharePoint.Deployment.SPObjectImportedEventArgs">SP event agruments</see> to 
    /// <see cref="DeploymentImportedEventArgs">SP3M event arguments</see> and containes as much information
    /// as in original event argument.
    /// event arguments.
    /// </summary>
    /// <param name="e">Native <see cref="SPObjectImportedEventArgs">event agruments</see> to convert from.</param>
    /// <returns>SP3M <see cref="SP3M.SPImportEventArgs">event agruments</see>.</returns>
    public static DeploymentImportedEventArgs Convert(SPObjectImportedEventArgs e)
    {
      // The arguments are passed positionally, so their order must match the constructor: type,
      // source URL, target URL, source id, target id.
      return new DeploymentImportedEventArgs(e.Type, e.SourceUrl, e.TargetUrl, e.SourceId, e.TargetId);
    }
  }
  
  /// <summary>
  /// Arguments sent by <see cref="DeploymentImportedEventHandler"/>.
  /// </summary>
  public sealed class DeploymentImportedEventArgs : EventArgs
  {
    /// <summary>
    /// All values are set once here; the properties have private setters, so the object cannot be
    /// changed after it is built.
    /// </summary>
    public DeploymentImportedEventArgs(
      Microsoft.SharePoint.Deployment.SPDeploymentObjectType type, 
      string sourceUrl, 
      string targetUrl, 
      System.Guid sourceID, 
      System.Guid targetID)
    {
      ObjectType = type;
      SourceUrl = sourceUrl;
      TargetUrl = targetUrl;
      SourceID = sourceID;
      TargetID = targetID;
    }

    public Microsoft.SharePoint.Deployment.SPDeploymentObjectType ObjectType { get; private set; }

    public string SourceUrl { get; private set; }

    public string TargetUrl { get; private set; }

    public System.Guid SourceID { get; private set; }

    public System.Guid TargetID { get; private set; }
  }
}
