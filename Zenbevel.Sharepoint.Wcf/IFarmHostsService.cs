using System.ServiceModel;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{
	/// <summary>
	/// This service is intended to register Sharepoint zenbevel hosts.
	/// </summary>
	[ServiceContractBinding(TransferMode.Buffered, true)]
	[ServiceContract(Namespace = "http://zenbevel.com/wcf/aspde/services/IFarmHostsService")]
	public interface IFarmHostsService
    {
        /// <summary>
        /// Used to notify Service that Host is ready and
        /// can process request defined by hostingAbsoluteUri
        /// </summary>
        [OperationContract]
        void HostingReady(string hostingAbsoluteUri);
    }
}
