using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    /// <summary>
    /// Takes a channel already bound through BindExportService and owns it from then on.
    /// </summary>
    internal class RemoteSiteCollectionExporter : SiteCollectionExporter {
        public RemoteSiteCollectionExporter( Communication<IFarmExportService> communication ) {
            Communication = communication;
        }

        /// <summary>
        /// Closing the channel ends the export binding made before construction.
        /// </summary>
        public void Dispose( ) {
            Communication.Dispose();
        }

        Communication<IFarmExportService> Communication;
    }
}
