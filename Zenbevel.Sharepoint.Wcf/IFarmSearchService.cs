/*
 * Declares a buffered WCF contract that searches below a root object of the bound farm for a list
 * of substrings, in normal or streamed form. Results are read in batches, and a search is removed
 * by its session Guid.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{
    [ServiceContractBinding(TransferMode.Buffered, false)]
    [ServiceContract(Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmSearchService")]
    public interface IFarmSearchService
    {
        [OperationContract]
        void BindFarm(Guid farmID);

        [OperationContract]
        Guid StartSearch(FarmObject root, List<string> substrings);        
        
        [OperationContract]
        Guid StartStreamSearch(FarmObject root, List<string> substrings);

        [OperationContract]
        void RemoveSearch(Guid searchSessionID);        

        [OperationContract]
        bool IsOperationComplete(Guid asyncOperationID);

        /// <summary>
        /// Takes a search session Guid, unlike End, which takes the operation Guid that this call
        /// returns.
        /// </summary>
        [OperationContract]
        Guid StartReadSearchResults(Int32 count, TimeSpan quantum, Guid searchSessionID);
        [OperationContract]
        List<SearchResult> EndReadSearchResults(Guid asyncOperationID);
     }
}
