/*
 * Declares a buffered, session-bound WCF contract that matches the export contract for imports:
 * bind a farm, get or set ImportSettings, then start, cancel and watch the import and read its
 * status and errors, each as a Start/End pair joined by an operation Guid.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{
    /// <summary>
    /// As with export, SessionMode.Required keeps a client's calls in one session, which the later
    /// calls need because none of them carries a farm ID.
    /// </summary>
    [ServiceContractBinding(TransferMode.Buffered, false)]
    [ServiceContract(SessionMode = SessionMode.Required, Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmImportService")]
    public interface IFarmImportService
    {
        [OperationContract]
        void BindImportService(Guid farmID);
        
        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetImportSettings();
        [OperationContract]
        ImportSettings EndGetImportSettings(Guid asyncOperationID);

        [OperationContract]
        Guid StartSetImportSettings(ImportSettings importSettings);
        [OperationContract]        
        void EndSetImportSettings(Guid asyncOperationID);
        
        #region Import
        
        /// <summary>
        /// Start, cancel and the status queries take no arguments, so what they act on must come
        /// from the bound farm and the settings.
        /// </summary>
        [OperationContract]
        Guid StartStartImport();
        [OperationContract]
        void EndStartImport(Guid asyncOperationID);

        [OperationContract]
        Guid StartCancelImport();
        [OperationContract]
        void EndCancelImport(Guid asyncOperationID);

        /// <summary>
        /// Finished and running are separate queries, and each gives a bool from its own End call.
        /// </summary>
        [OperationContract]
        Guid StartIsImportFinished();
        [OperationContract]        
        bool EndIsImportFinished(Guid asyncOperationID);

        [OperationContract]
        Guid StartIsImportRunning();
        [OperationContract]        
        bool EndIsImportRunning(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetLastImportStatus();
        [OperationContract]
        DeploymentStatus EndGetLastImportStatus(Guid asyncOperationID);

        [OperationContract]
		Guid StartGetLastImportError();
        [OperationContract]
		DeploymentError EndGetLastImportError(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetAllImportErrors();
        [OperationContract]
        List<DeploymentError> EndGetAllImportErrors(Guid asyncOperationID);

        #endregion
    }
}
