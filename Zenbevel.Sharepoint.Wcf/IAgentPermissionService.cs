/*
 * Declares a buffered WCF contract for a two-step folder write check: Start returns a Guid that
 * the client passes to IsOperationComplete to poll and then to End for the answer.
 */
using System;
using System.ServiceModel;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{
    [ServiceContractBinding(TransferMode.Buffered, false)]
    [ServiceContract(Namespace = "http://zenbevel.com/wcf/aspde/services/IAgentPermissionService")]
    public interface IAgentPermissionService
    {
        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);

        [OperationContract]
        Guid StartCheckFolderWriteAccessibility(string path, NetCredentials pathAccess, NetCredentials writer);
        [OperationContract]
        bool EndCheckFolderWriteAccessibility(Guid asyncOperationID);
        
    }
}
