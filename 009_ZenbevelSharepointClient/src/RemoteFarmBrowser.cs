using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    /// <summary>
    /// Takes a channel already bound to a farm and owns it from then on.
    /// </summary>
    internal class RemoteFarmBrowser : FarmBrowser {
        public RemoteFarmBrowser( Communication<IFarmBrowseService> communication ) {
            Communication = communication;
        }

        /// <summary>
        /// Closing the channel ends the farm binding made before construction.
        /// </summary>
        public void Dispose() {
            Communication.Dispose();
        }

        private Communication<IFarmBrowseService> Communication;
    }    
}
