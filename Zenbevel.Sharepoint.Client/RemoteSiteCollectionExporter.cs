/*
 * Drives a site collection export on the agent over one channel that RemoteFarm bound to the farm
 * before handing it over. Settings can be read or replaced, and objects can be checked for support
 * or expanded to their parents. The export can be started and cancelled, and watched through
 * status, error and running queries. Every method goes through AsyncOperationUtility.Complete, so
 * each blocks until its own agent operation is done.
 */
using System.Collections.Generic;
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    internal class RemoteSiteCollectionExporter : SiteCollectionExporter {
        public RemoteSiteCollectionExporter( Communication<IFarmExportService> communication ) {
            Communication = communication;
        }

        public ExportSettings GetSettings( ) {
            // Proxy is read three times here; each read takes the proxy of the same held channel,
            // so both delegates and the Start call go to one connection.
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetExportSettings(), Proxy.EndGetExportSettings );
        }

        public void SetSettings( ExportSettings settings ) {
            AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartSetExportSettings( settings ), Proxy.EndSetExportSettings );
        }

        public List<ExportObject> GetSuportedObjects( List<ExportObject> exportObjects ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetSuportedObjects( exportObjects ), Proxy.EndGetSuportedObjects );
        }

        public List<ExportObject> GetParentObjectsHierarchy( ExportObject exportObject ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetParentObjectsHierarchy( exportObject ), Proxy.EndGetParentObjectsHierarchy );
        }

        public void Start( ) {
            // Complete waits only for the agent's start-export operation; IsFinished and IsRunning
            // are the separate queries that follow the export after that.
            AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartStartExport(), Proxy.EndStartExport );
        }

        public void Cancel( ) {
            AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartCancelExport(), Proxy.EndCancelExport );
        }

        public bool IsFinished( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartIsExportFinished(), Proxy.EndIsExportFinished );
        }

        public bool IsRunning( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartIsExportRunning(), Proxy.EndIsExportRunning );
        }

        public DeploymentStatus GetLastStatus( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetLastExportStatus(), Proxy.EndGetLastExportStatus );
        }

        public DeploymentError GetLastError( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetLastExportError(), Proxy.EndGetLastExportError );
        }

        public List<DeploymentError> GetAllExportErrors( ) {
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetAllExportErrors(), Proxy.EndGetAllExportErrors );
        }

        public ExportObject GetExportObject( FarmObject farmObject ) {
            // Gets the ExportObject for a browsed FarmObject; GetSuportedObjects and
            // GetParentObjectsHierarchy take that type.
            return AsyncOperationUtility.Complete( Proxy.IsOperationComplete, Proxy.StartGetExportObject( farmObject ), Proxy.EndGetExportObject );
        }

        IFarmExportService Proxy {
            get { return Communication.GetProxy(); }
        }

        public void Dispose( ) {
            // No cancel is sent; Dispose only closes the channel.
            Communication.Dispose();
        }

        Communication<IFarmExportService> Communication;
    }
}
