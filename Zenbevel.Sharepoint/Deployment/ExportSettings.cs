using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;

namespace Zenbevel.Sharepoint.Deployment
{
  /// <summary>
  /// Configures SPFarm deployment.
  /// </summary>
  public sealed partial class ExportSettings : DeploymentSettings
  {
  }    
}
