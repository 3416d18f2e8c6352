/*
 * Declares a buffered WCF contract to open a farm locally or from a content database and to close
 * one by farm ID, each as a Start/End pair keyed by an operation Guid.
 */
using System;
using System.ServiceModel;
using Zenbevel.MsSql;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;


namespace Zenbevel.Sharepoint.Wcf
{
    [ServiceContractBinding(TransferMode.Buffered, false)]
    [ServiceContract(Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmControlService")]
    public interface IFarmControlService
    {
        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);
        
        [OperationContract]
        Guid StartOpenLocalFarm(NetCredentials farmUser);
        /// <summary>
        /// End returns a second Guid, separate from the operation ID passed in, and
        /// EndOpenContentDatabaseFarm does the same.
        /// </summary>
        [OperationContract]
        Guid EndOpenLocalFarm(Guid asyncOperationID);

        [OperationContract]
        Guid StartOpenContentDatabaseFarm(NetCredentials farmUser, InstanceInfo databaseInstance, DatabaseInfo databaseInfo, Credentials instanceCredentials);
        [OperationContract]
        Guid EndOpenContentDatabaseFarm(Guid asyncOperationID);

        [OperationContract]
        Guid StartCloseFarm(Guid farmID);
        [OperationContract]
        void EndCloseFarm(Guid asyncOperationID);
    }
}
