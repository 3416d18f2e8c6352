/*
 * Runs a WCF service that lets a client log on as a farm user, which starts a farm hosting process
 * under that user's credentials and returns the path of the process's endpoint. Each Start method
 * runs its work on a delegate's BeginInvoke and returns a Guid that the client later passes to the
 * matching End method, or to IsOperationComplete to poll. The pending operations and the
 * HostingManager are static, so every session shares them, and a Start and its End may be served
 * by different instances. The spawned process calls HostingReady with its own uri, which releases
 * the logon waiting inside HostingManager.OpenHosting.
 */
#region using directives

using System;
using System.ServiceModel;
using Zenbevel.Native;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;
#endregion

namespace Zenbevel.Sharepoint.Wcf
{
    [ImplementsServiceContract(typeof(ILogonService))]
    [ImplementsServiceContract(typeof(IFarmHostsService))]
    [ServiceLogging()]
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AgentServicesProxyHost : IDisposable, IFarmHostsService, ILogonService
    {
        #region private fields

        /// <summary>
        /// Static because sessions are per-instance: the Guid from a Start call must still resolve
        /// if the End call reaches another instance.
        /// </summary>
        private static readonly AsyncOperationsHolder AsyncOperations = new AsyncOperationsHolder();
        private static readonly HostingManager HostingManager = new HostingManager();
        /// <summary>
        /// Heartbeat interval in seconds, handed to clients by the alive functions below.
        /// </summary>
        private static int HeartbeatInterval = 5;

        #endregion

        #region Start/End logic functions

        /// <summary>
        /// Adds asynchronous operation to list, returns its id
        /// </summary>
        /// <param name="asyncOperation">Asynchronous operation to be added</param>
        /// <returns>Id of asynchronous operation</returns>
        private static Guid AddAsyncOperation(IAsyncResult asyncOperation)
        {
            return AsyncOperations.AddAsyncOperation(asyncOperation);
        }

        /// <summary>
        /// Waits for asynchronous operation and returns it 
        /// </summary>
        /// <param name="asyncOperationID">Id of asynchronous operation</param>
        /// <returns>Asynchronous operation</returns>
        private static IAsyncResult WaitAndGetAsyncOperation(Guid asyncOperationID)
        {
            return AsyncOperations.WaitAndRemoveAsyncOperation(asyncOperationID);
        }

        #endregion

        #region IAsyncHost Members

        /// <summary>
        /// Lets a client check progress without blocking, since the End methods wait until the
        /// operation finishes.
        /// </summary>
        public bool IsOperationComplete(Guid asyncOperationID)
        {
	    return AsyncOperations.IsAsyncOperationComplete(asyncOperationID);
	}
	
        #endregion

	#region IFarmHostsService Members

	/// <summary>
	/// Called by the spawned farm hosting process; uri must be absolute and equal the uri it got on
	/// its command line, or the lookup in HostingManager fails.
	/// </summary>
	public void HostingReady(string uri)
        {
            HostingManager.HostingReady(GetEndpoint(uri));
        }

	#endregion

	#region Hosting managment functions

	private static WcfEndpoint GetEndpoint(string uri)
	{
            return new WcfEndpoint(GetUri(uri));
        }

        private static Uri GetUri(string uri)
        {
            return new Uri(uri, UriKind.Absolute);
        }

		private static string OpenHosting(NetCredentials farmUser, Uri baseAddress)
		{
            WcfEndpoint endpoint = HostingManager.OpenHosting(baseAddress, farmUser);

            return endpoint.GetEndpointAddress().AbsolutePath;
		}

        #endregion

        #region Asynchronous hosting creation functions                

        /// <summary>
        /// Kept in a static field so EndInvoke is called on the same delegate whose BeginInvoke
        /// produced the result; any exception from OpenHosting surfaces there.
        /// </summary>
        private static Func<NetCredentials, Uri, string> OpenHostingDelegate = OpenHosting;

		public Guid StartLogon(NetCredentials farmUser)
		{
            // GetBaseAddress reads OperationContext.Current, so it is evaluated here in the
            // request call, before BeginInvoke moves the work to another thread.
            return AddAsyncOperation(OpenHostingDelegate.BeginInvoke(farmUser, GetBaseAddress(), null, null));		
		}

		public string EndLogon(Guid asyncOperationID)
		{
            return OpenHostingDelegate.EndInvoke(WaitAndGetAsyncOperation(asyncOperationID));
        }

        #endregion

        #region Alive functions

        private static Func<int> GetSecondsToNextAliveRequestDelegate = GetSecondsToNextAliveRequest;

        private static int GetSecondsToNextAliveRequest()
        {
            return HeartbeatInterval;
        }

        public Guid StartGetSecondsToNextAliveRequest()
        {
            return AddAsyncOperation(GetSecondsToNextAliveRequestDelegate.BeginInvoke(null, null));
		}

		public int EndGetSecondsToNextAliveRequest(Guid asyncOperationID)
		{
		    return GetSecondsToNextAliveRequestDelegate.EndInvoke(WaitAndGetAsyncOperation(asyncOperationID));
        }

        #endregion

        #region private helper methods

        private Uri GetBaseAddress()
	    {
	        Uri wcfAddress = OperationContext.Current.Channel.LocalAddress.Uri;
	        return new Uri(wcfAddress.Scheme + "://" + wcfAddress.Host + ":" + wcfAddress.Port);
	    }

        #endregion

        #region IDisposable members

        public void Dispose()
        {
        }

        #endregion
    }
}
