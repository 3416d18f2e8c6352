/*
 * Declares a buffered, session-bound WCF contract that drives a farm export. BindExportService
 * names the farm, the settings and the object list are read or set, and then the export is
 * started, watched and cancelled, and its status and errors are read. Every step is a Start call
 * that returns an operation Guid and an End call that takes it, with IsOperationComplete to poll.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{
    /// <summary>
    /// SessionMode.Required makes WCF refuse bindings that cannot carry a session, so each client
    /// proxy's calls go through one session.
    /// </summary>
    [ServiceContractBinding(TransferMode.Buffered, false)]
    [ServiceContract(SessionMode = SessionMode.Required, Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmExportService")]
    public interface IFarmExportService
    {
        [OperationContract]
        void BindExportService(Guid farmID);
        
        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetExportSettings();
        [OperationContract]
        ExportSettings EndGetExportSettings(Guid asyncOperationID);

        [OperationContract]
        Guid StartSetExportSettings(ExportSettings settings);
        [OperationContract]        
        void EndSetExportSettings(Guid asyncOperationID);
        
        /// <summary>
        /// Takes a list of export objects, and End hands back a list of the same type.
        /// </summary>
        [OperationContract]
        Guid StartGetSuportedObjects(List<ExportObject> exportObjects);
        [OperationContract]
        List<ExportObject> EndGetSuportedObjects(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetParentObjectsHierarchy(ExportObject exportObject);
        [OperationContract]
        List<ExportObject> EndGetParentObjectsHierarchy(Guid asyncOperationID);

        #region Export

        /// <summary>
        /// StartStartExport takes no arguments, so anything it needs must come from the calls above
        /// in the same session.
        /// </summary>
        [OperationContract]
        Guid StartStartExport();
        [OperationContract]
        void EndStartExport(Guid asyncOperationID);

        [OperationContract]
        Guid StartCancelExport();
        [OperationContract]
        void EndCancelExport(Guid asyncOperationID);

        [OperationContract]
        Guid StartIsExportFinished();
        [OperationContract]
        bool EndIsExportFinished(Guid asyncOperationID);

        [OperationContract]
        Guid StartIsExportRunning();
        [OperationContract]
        bool EndIsExportRunning(Guid asyncOperationID);
		
        [OperationContract]
        Guid StartGetLastExportStatus();
        [OperationContract]
        DeploymentStatus EndGetLastExportStatus(Guid asyncOperationID);

        /// <summary>
        /// The last-error call returns one DeploymentError, and the all-errors call returns a list.
        /// </summary>
        [OperationContract]
        Guid StartGetLastExportError();
        [OperationContract]
        DeploymentError EndGetLastExportError(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetAllExportErrors();
        [OperationContract]
        List<DeploymentError> EndGetAllExportErrors(Guid asyncOperationID);
		
		[OperationContract]
        Guid StartGetExportObject(FarmObject farmObject);
        [OperationContract]
        ExportObject EndGetExportObject(Guid asyncOperationID);
        #endregion
    }
}
