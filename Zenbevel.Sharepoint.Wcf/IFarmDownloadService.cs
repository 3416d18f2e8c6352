/*
 * Declares a WCF contract set to streamed transfer for fetching attachment streams, the first and
 * then the next, each as a Start/End pair.
 */
using System;
using System.ServiceModel;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{    
    [ServiceContractBinding(TransferMode.Streamed, false)]
    [ServiceContract(Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmDownloadService")]
    public interface IFarmDownloadService
    {
        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);

        /// <summary>
        /// These Start/End pairs pass an AsyncOperationID object, while IsOperationComplete takes a
        /// plain Guid.
        /// </summary>
        [OperationContract]
        AsyncOperationID StartGetFileStream(AttachementStreamRequest request);
        [OperationContract]
        AttachementStream EndGetFileStream(AsyncOperationID asyncOperationID);

        [OperationContract]
        AsyncOperationID StartGetNextFileStream(NextAttachmentStreamRequest request);
        [OperationContract]
        StreamSearchResult EndGetNextFileStream(AsyncOperationID asyncOperationID);
     }
}
