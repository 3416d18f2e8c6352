/*
 * Starts a farm hosting process under a given user and waits until that process reports that its
 * endpoint is ready. OpenHosting generates a unique endpoint uri, registers an entry holding a
 * ready event under that uri, launches the process with the uri as its argument, and blocks until
 * the process either calls HostingReady with the same uri or exits. The entry is removed once the
 * wait ends, whatever its outcome, so HostingReady can only find it during that window. All
 * entries live in one dictionary that every access locks.
 */
#region using derectives

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading;

using Zenbevel.Wcf;
using Zenbevel.Native;

using Zenbevel.Sharepoint.Client;
#endregion

namespace Zenbevel.Sharepoint.Wcf
{
    internal class HostingManager
    {
        public WcfEndpoint OpenHosting(Uri baseAddress, NetCredentials farmUser)
        {
            string endpointString = GenerateEndpointName(baseAddress);

            WcfEndpoint endpoint = new WcfEndpoint(
                    new Uri(endpointString),
                    new NetworkCredential(farmUser.User, farmUser.Password, farmUser.Domain)
                );

            // Registered before the process is launched, so a process that reports quickly already
            // finds its entry.
            lock (HostingList)
            {
                HostingList[endpointString] = new Hosting(endpoint);
            }

            WaitHandle processExited;
            try
            {
                if (!CreateFarmHostingProcess(farmUser, endpoint, out processExited))
                {
                    throw new ApplicationException("Cannot create farm hosting process.");
                }
            }
            catch
            {
                // Drops the entry when the launch fails or throws, then rethrows the original
                // exception.
                CloseHosting(endpoint);

                throw;
            }

            bool ready = WaitUntilReady(endpoint, processExited);
            // Removed after both success and failure; a later HostingReady for this uri no longer
            // finds a key and the indexer throws KeyNotFoundException.
            CloseHosting(endpoint);
            processExited.Close();

            if (!ready)
            {
                throw new ApplicationException("Farm hosting process ended before it was ready.");
            }

            return endpoint;
        }

        public void HostingReady(WcfEndpoint endpoint)
        {
            EventWaitHandle readyEvent;

            lock (HostingList)
            {
                // Fails with KeyNotFoundException if no OpenHosting is currently waiting on this
                // uri.
                readyEvent = HostingList[GetID(endpoint)].ReadyEvent;
            }

            readyEvent.Set();
        }

        private void CloseHosting(WcfEndpoint endpoint)
        {
            lock (HostingList)
            {
                HostingList.Remove(endpoint.GetEndpointAddress().AbsoluteUri);
            }
        }

        private bool WaitUntilReady(WcfEndpoint endpoint, WaitHandle processExited)
        {
            EventWaitHandle readyEvent;

            lock (HostingList)
            {
                readyEvent = HostingList[GetID(endpoint)].ReadyEvent;
            }

            // Waits with no timeout until the process calls HostingReady; false if the process
            // ends first.
            return WaitHandle.WaitAny(new WaitHandle[] { readyEvent, processExited }) == 0;
        }

        /// <summary>
        /// Lookups rely on this string matching endpointString, the key OpenHosting stored.
        /// </summary>
        private static string GetID(WcfEndpoint endpoint)
        {
            return endpoint.GetEndpointAddress().AbsoluteUri;
        }

        private string GenerateEndpointName(Uri baseAddress)
        {
            Uri resultUri = new Uri(baseAddress, "/local/" + Guid.NewGuid().ToString() + "/");

            return resultUri.AbsoluteUri;
        }

        private bool CreateFarmHostingProcess(NetCredentials farmUser, WcfEndpoint endpoint, out WaitHandle processExited)
        {
            // Logs the farm user on interactively; the duplicated token is the identity the new
            // process runs under.
            using (SecurityContext sc = new SecurityContext(farmUser.Domain, farmUser.User, farmUser.Password, LOGON_TYPE.LOGON32_LOGON_INTERACTIVE))
            {
                IntPtr dupToken = sc.GetDuplicatedToken();

                // The endpoint uri is passed as the single command-line argument, so the process
                // can report back with the same key; both are quoted, so a folder with spaces stays
                // one path.
                string commandLine = "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"ASPDEHost.exe") + "\" \"" + endpoint.GetEndpointAddress().AbsoluteUri + "\"";

                return ProcessLauncher.LaunchProcessAsUserWithEnvironment(commandLine, dupToken, out processExited);            
            }
        }
        #region data structures

        /// <summary>
        /// A struct, so the dictionary hands out copies, but every copy refers to the same
        /// ReadyEvent object.
        /// </summary>
        private struct Hosting
        {
            public Hosting(WcfEndpoint endpoint)
            {
                Endpoint = endpoint;
                // Starts unsignalled; one Set releases the single waiter in WaitUntilReady.
                ReadyEvent = new AutoResetEvent(false);
            }

            public WcfEndpoint Endpoint;
            public AutoResetEvent ReadyEvent;
        }

        #endregion

        /// <summary>
        /// Shared by all sessions through the static manager, so every read and write takes a lock
        /// on this dictionary.
        /// </summary>
        private Dictionary<string, Hosting> HostingList = new Dictionary<string, Hosting>();
    }
}
