using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    /// <summary>
    /// Takes a channel already bound through BindImportService and owns it from then on.
    /// </summary>
    internal class RemoteSiteCollectionImporter : SiteCollectionImporter {
        public RemoteSiteCollectionImporter( Communication<IFarmImportService> communication ) {
            Communication = communication;
        }

        /// <summary>
        /// Closing the channel ends the import binding made before construction.
        /// </summary>
        public void Dispose( ) {
            Communication.Dispose();
        }

        Communication<IFarmImportService> Communication;
    }
}
