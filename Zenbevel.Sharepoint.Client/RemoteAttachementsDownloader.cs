/*
 * Fetches attachment streams from an opened farm through a download channel that it owns and
 * closes on Dispose.
 */
using System;
using Zenbevel.Wcf;
using Zenbevel.Sharepoint.Wcf;

namespace Zenbevel.Sharepoint.Client {
    internal class RemoteAttachementsDownloader : AttachementsDownloader {
        public RemoteAttachementsDownloader( Communication<IFarmDownloadService> communication, Guid farmID ) {
            Communication = communication;
            FarmID = farmID;
        }

        public AttachementStream GetFileStream( AttachementStreamRequest attachementObject ) {
            IFarmDownloadService proxy = Communication.GetProxy();
            // Writes the farm ID into the caller's request object, so the caller need not set it;
            // the request is changed in place.
            attachementObject.FarmID = FarmID;
            AsyncOperationID operationID = proxy.StartGetFileStream( attachementObject );
            // The operation ID comes wrapped: the wait polls on its inner Guid, while End takes
            // the whole wrapper.
            AsyncOperationUtility.WaitForOperationComplete( proxy.IsOperationComplete, operationID.OperationID );
            return proxy.EndGetFileStream( operationID );
        }

        public void Dispose( ) {
            Communication.Dispose();
        }

        Communication<IFarmDownloadService> Communication;
        Guid FarmID = Guid.Empty;
    }
}
