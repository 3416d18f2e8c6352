using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;

namespace Zenbevel.Sharepoint.Deployment
{
  /// <summary>
  /// Configures SPFarm deployment.
  /// </summary>
  public sealed partial class ExportSettings : DeploymentSettings
  {
  }    
}
