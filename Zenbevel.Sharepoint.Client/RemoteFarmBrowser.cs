/*
 * Walks and inspects a farm's object tree over one channel that RemoteFarm has already bound to
 * the farm, so no call here passes the farm ID. Each method sends a Start call, polls for
 * completion once a second through AsyncOperationUtility and returns what the End call yields.
 * Each call therefore blocks its caller until the agent answers. This object owns the channel and
 * closes it on Dispose.
 */
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    internal class RemoteFarmBrowser : FarmBrowser {
        public RemoteFarmBrowser( Communication<IFarmBrowseService> communication ) {
            Communication = communication;
        }

        public FarmObject GetRoot() {
            IFarmBrowseService proxy = Communication.GetProxy();
            // C# evaluates arguments left to right, so StartGetRoot is sent before Complete begins
            // polling; the same holds for every method here.
            return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartGetRoot(), proxy.EndGetRoot );
        }

        public FarmObjectCollection GetChildren( FarmObject parent ) {
            IFarmBrowseService proxy = Communication.GetProxy();
            return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartGetChildren( parent ), proxy.EndGetChildren );
        }

        public FarmObject GetParent( FarmObject child ) {
            IFarmBrowseService proxy = Communication.GetProxy();
            return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartGetParent( child ), proxy.EndGetParent );
        }

        public bool IsSiteContainObject( FarmObject webSiteObject, string objectServerRelativeUrl ) {
            IFarmBrowseService proxy = Communication.GetProxy();
            return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartIsSiteContainObject( webSiteObject, objectServerRelativeUrl ), proxy.EndIsSiteContainObject );
        }

        public FarmObjectDetails GetDetails( FarmObject requiringDetailObject ) {
            IFarmBrowseService proxy = Communication.GetProxy();
            return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartGetDetails( requiringDetailObject ), proxy.EndGetDetails );
        }

        public FarmVersion GetVersion() {
            IFarmBrowseService proxy = Communication.GetProxy();
            return AsyncOperationUtility.Complete( proxy.IsOperationComplete, proxy.StartGetFarmVersion(), proxy.EndGetFarmVersion );
        }

        public void Dispose() {
            Communication.Dispose();
        }

        private Communication<IFarmBrowseService> Communication;
    }    
}
