/*
 * Declares a buffered WCF contract to log a user on with network credentials and get a string
 * back, and to ask how many seconds remain before the next alive request, both as Start/End pairs.
 */
using System;
using System.ServiceModel;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{
    [ServiceContractBinding(TransferMode.Buffered, false)]
    [ServiceContract(Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmLogonService")]
    public interface ILogonService
    {
        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);

        [OperationContract]        
        Guid StartLogon(NetCredentials farmUser);
        [OperationContract]
        string EndLogon(Guid asyncOperationID);
        
        [OperationContract]
        Guid StartGetSecondsToNextAliveRequest();
        [OperationContract]
        int EndGetSecondsToNextAliveRequest(Guid asyncOperationID);       
    }
}
