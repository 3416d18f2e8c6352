/*
 * Declares a buffered WCF contract for walking a farm's object tree. After BindFarm, each query is
 * split into a Start call that returns an operation Guid and an End call that takes it, with
 * IsOperationComplete to poll in between.
 */
using System;
using System.ServiceModel;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{    
    // Inside this namespace the bare name would bind to the farm layer's FarmVersion.
    using FarmVersion = Zenbevel.Sharepoint.Client.FarmVersion;

    [ServiceContractBinding(TransferMode.Buffered, false)]
    [ServiceContract(Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmBrowseService")]
    public interface IFarmBrowseService
    {
        /// <summary>
        /// None of the Start operations below takes a farm ID, so this is where the service is told
        /// which farm to browse.
        /// </summary>
        [OperationContract]
        void BindFarm(Guid farmID);

        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetRoot();        
        [OperationContract]
        FarmObject EndGetRoot(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetChildren(FarmObject parent);        
        [OperationContract]
        FarmObjectCollection EndGetChildren(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetParent(FarmObject children);        
        [OperationContract]
        FarmObject EndGetParent(Guid asyncOperationID);
        
		/// <summary>
		/// The site is passed as a FarmObject and the target as a server-relative URL string, and
		/// End gives a yes or no.
		/// </summary>
		[OperationContract]
        Guid StartIsSiteContainObject(FarmObject webSiteObject, string objectServerRelativeUrl);
		[OperationContract]
        bool EndIsSiteContainObject(Guid asyncOperationID);
        
        [OperationContract]
        Guid StartGetDetails(FarmObject item);        
        [OperationContract]
        FarmObjectDetails EndGetDetails(Guid asyncOperationID);

        [OperationContract]
        Guid StartGetFarmVersion();
        [OperationContract]
        FarmVersion EndGetFarmVersion(Guid asyncOperationID);
     }
}
