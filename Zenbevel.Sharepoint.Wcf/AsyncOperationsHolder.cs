using System;
using System.Collections.Generic;

namespace Zenbevel.Sharepoint.Wcf
{
    /// <summary>
    /// Keeps each started operation's IAsyncResult under a fresh Guid so a client can poll it and
    /// later collect it. Every access to the dictionary takes its lock, since the services call
    /// it from several threads.
    /// </summary>
    public class AsyncOperationsHolder
    {		
		public Guid AddAsyncOperation(IAsyncResult asyncOperation)
		{
			Guid result= Guid.NewGuid();
			lock (AsyncOperationsResult)
			{
				AsyncOperationsResult[result] = asyncOperation;
			}

			return (result);
		}

		/// <summary>
		/// An unknown or already collected ID counts as complete, so polling never blocks on an ID
		/// that WaitAndRemoveAsyncOperation has taken.
		/// </summary>
		public bool IsAsyncOperationComplete(Guid asyncOperationID)
		{					
			lock (AsyncOperationsResult)
			{
				return (!AsyncOperationsResult.ContainsKey(asyncOperationID) ||											
					    AsyncOperationsResult[asyncOperationID].IsCompleted);			
			}
		}

		/// <summary>
		/// Removes the entry before blocking, so a second collect for the same ID returns null
		/// rather than waiting twice. Blocks until the operation's wait handle signals.
		/// </summary>
		public IAsyncResult WaitAndRemoveAsyncOperation(Guid asyncOperationID)
		{
			IAsyncResult result = null;

			lock (AsyncOperationsResult)
			{
				if (AsyncOperationsResult.ContainsKey(asyncOperationID))
				{													
					result = AsyncOperationsResult[asyncOperationID];
					AsyncOperationsResult.Remove(asyncOperationID);
				}
			}

			if (result != null)
			{
				result.AsyncWaitHandle.WaitOne();
			}

			return (result);
		}
		
		private Dictionary<Guid, IAsyncResult> AsyncOperationsResult = new Dictionary<Guid, IAsyncResult>();
    }
}
