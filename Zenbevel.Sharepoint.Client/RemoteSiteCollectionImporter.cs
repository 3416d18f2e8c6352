/*
 * Drives a site collection import on the agent the same way the exporter drives an export. It uses
 * one channel that RemoteFarm bound to the farm, reads and writes settings, starts and cancels the
 * import, and queries state and errors. Each call blocks in AsyncOperationUtility.Complete until
 * its agent operation finishes.
 */
using System.Collections.Generic;
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    internal class RemoteSiteCollectionImporter : SiteCollectionImporter {
        public RemoteSiteCollectionImporter( Communication<IFarmImportService> communication ) {
            Communication = communication;
        }

        public ImportSettings GetSettings( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetImportSettings(), Proxy.EndGetImportSettings );
        }

        public void SetSettings( ImportSettings settings ) {
            AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartSetImportSettings( settings ), Proxy.EndSetImportSettings );
        }

        public void Start( ) {
            // Complete waits for the start-import operation only; IsFinished and IsRunning are the
            // separate queries for what follows.
            AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartStartImport(), Proxy.EndStartImport );
        }

        public void Cancel( ) {
            AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartCancelImport(), Proxy.EndCancelImport );
        }

        public bool IsFinished( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartIsImportFinished(), Proxy.EndIsImportFinished );
        }

        public bool IsRunning( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartIsImportRunning(), Proxy.EndIsImportRunning );
        }

        public DeploymentStatus GetLastStatus( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetLastImportStatus(), Proxy.EndGetLastImportStatus );
        }

        public DeploymentError GetLastError( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetLastImportError(), Proxy.EndGetLastImportError );
        }

        public List<DeploymentError> GetAllImportErrors( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetAllImportErrors(), Proxy.EndGetAllImportErrors );
        }

        IFarmImportService Proxy {
            // A property rather than a field, so each use takes the proxy from the held channel at
            // that moment.
            get { return Communication.GetProxy(); }
        }

        public void Dispose( ) {
            // No cancel is sent to the agent; only the channel is closed.
            Communication.Dispose();
        }

        Communication<IFarmImportService> Communication;
    }
}
