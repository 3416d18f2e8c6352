/*
 * Hosts the agent's remote services as one per-session WCF endpoint. The endpoint covers logon,
 * heartbeat, permission checks, farm open and close, browsing, export, import, search and file
 * streaming. Most operations are split into a Start/End pair: Start launches a static delegate on
 * a pool thread through BeginInvoke, stores the IAsyncResult in a holder shared by all sessions,
 * and returns a Guid. End exchanges that Guid for the result through EndInvoke, and
 * IsOperationComplete can be polled in between. A session must bind a farm before the browse,
 * export, import and search calls. Exporter, importer and farm live on the instance, while
 * operations and search tasks live in static holders.
 */
using System;
using System.ServiceModel;
using System.Threading;
using System.Collections.Generic;

using Zenbevel.MsSql;
using Zenbevel.Native;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Sharepoint.Wcf;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Wcf
{
    // Inside this namespace the bare names would bind to the farm layer's types.
    using Farm = Zenbevel.Sharepoint.Client.Farm;
    using FarmBrowser = Zenbevel.Sharepoint.Client.FarmBrowser;
    using FarmVersion = Zenbevel.Sharepoint.Client.FarmVersion;

    /// <summary>
    /// PerSession gives each client channel its own instance, so Farm, Exporter and Importer belong
    /// to one session. Multiple concurrency means calls within that session may run at the same
    /// time on different threads.
    /// </summary>
    [ImplementsServiceContract(typeof(IFarmControlService))]
    [ImplementsServiceContract(typeof(IFarmBrowseService))]
    [ImplementsServiceContract(typeof(IFarmExportService))]
    [ImplementsServiceContract(typeof(IFarmImportService))]
    [ImplementsServiceContract(typeof(IFarmSearchService))]
    [ImplementsServiceContract(typeof(IFarmDownloadService))]
    [ServiceBehavior(InstanceContextMode=InstanceContextMode.PerSession, ConcurrencyMode=ConcurrencyMode.Multiple)]
    [ImplementsServiceContract(typeof(ILogonService))]
    [ImplementsServiceContract(typeof(IAgentPermissionService))]
    [ServiceLogging]
    public class AgentServicesHost : ILogonService, IAgentPermissionService, IDisposable, IFarmBrowseService, IFarmControlService, IFarmDownloadService, IFarmExportService, IFarmImportService, IFarmSearchService
    {
        /// <summary>
        /// The value GetHeartbeatSeconds reports to clients. It is static and not readonly, so any
        /// change applies to all sessions at once.
        /// </summary>
        static int HeartbeatInterval = 5;

        // Raising event ClientHeartbeat every this amount of seconds
        // Informing client about connection status
        public delegate void ClientHeartbeatHandler(object sender);
        /// <summary>
        /// Custom accessors keep subscription thread-safe without a lock, since handlers may be
        /// added or removed from any thread while GetSecondsAndEmitHeartbeat reads the field.
        /// </summary>
        public static event ClientHeartbeatHandler ClientHeartbeatEvent
        {
            add
            {   
                // Optimistic retry: combine the snapshot with the new handler and publish it only
                // if the field still holds that snapshot. CompareExchange returns the field's
                // actual value. If another thread changed the field in between, that value differs
                // from prevHandler and the loop retries from it, so no concurrent subscription is
                // lost.
                ClientHeartbeatHandler prevHandler;
                ClientHeartbeatHandler eventHandler = ClientHeartbeatDelegate;
                do
                {
                    prevHandler = eventHandler;
                    ClientHeartbeatHandler combinedHandler =
                    (ClientHeartbeatHandler)Delegate.Combine(eventHandler, value);
                    eventHandler =
                    Interlocked.CompareExchange<ClientHeartbeatHandler>(
                    ref ClientHeartbeatDelegate, combinedHandler, eventHandler);
                } while (eventHandler != prevHandler);
            }
            // Same compare-and-swap loop as add, with Delegate.Remove. Removing a handler that was
            // never added leaves the list unchanged, and removing the last one stores null.
            remove
            {
                ClientHeartbeatHandler prevHandler;
                ClientHeartbeatHandler eventHandler = ClientHeartbeatDelegate;
                do
                {
                    prevHandler = eventHandler;
                    ClientHeartbeatHandler removedHandler =
                    (ClientHeartbeatHandler)Delegate.Remove(eventHandler, value);
                    eventHandler =
                    Interlocked.CompareExchange<ClientHeartbeatHandler>(
                    ref ClientHeartbeatDelegate, removedHandler, eventHandler);
                } while (eventHandler != prevHandler);
            }
        }
        /// <summary>
        /// Backing field for ClientHeartbeatEvent. It is null when nobody is subscribed, which is
        /// why readers must test for null before invoking.
        /// </summary>
        static ClientHeartbeatHandler ClientHeartbeatDelegate;

        public AgentServicesHost()
        {
        }

        #region ILogonService Members        

        /// <summary>
        /// Worker for logon. It returns the path part of the host's first base address, so a host
        /// with no base addresses throws here and the exception surfaces from EndLogon.
        /// </summary>
        static string OpenHostingStub(OperationContext operationContext)
        {
            return operationContext.Host.BaseAddresses[0].AbsolutePath;
        }

        /// <summary>
        /// Static so that StartLogon and EndLogon use the same delegate instance. EndInvoke must be
        /// called on the delegate whose BeginInvoke produced the IAsyncResult.
        /// </summary>
        static Func<OperationContext, string> OpenHostingDelegate = OpenHostingStub;
        
        /// <summary>
        /// The current OperationContext is read here on the request thread and passed as an
        /// argument, so the worker gets the caller's context rather than reading it on the pool
        /// thread. The farmUser argument does not reach the worker.
        /// </summary>
        public Guid StartLogon(NetCredentials farmUser)
        {            
            return AddAsyncOperation( OpenHostingDelegate.BeginInvoke(OperationContext.Current, null, null) );
        }

        /// <summary>
        /// Blocks until the worker has finished. The returned string is the base-address path
        /// computed in OpenHostingStub, and any exception thrown there is rethrown here by
        /// EndInvoke.
        /// </summary>
        public string EndLogon(Guid asyncOperationID)
        {
            return OpenHostingDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        #endregion


        #region IAgentPermissionService Members        

        /// <summary>
        /// Synchronous and static. It returns 5 unless HeartbeatInterval has been changed.
        /// </summary>
        public static int GetHeartbeatSeconds()
        {
            return HeartbeatInterval;
        }

        /// <summary>
        /// Runs on a pool thread for each alive request. It fires every subscribed handler with the
        /// host instance as sender, then reports the interval. For example, a client calling
        /// StartGetSecondsToNextAliveRequest and then the matching End gets 5, and the handlers
        /// have already run by then.
        /// </summary>
        static int GetSecondsAndEmitHeartbeat(object sender)
        {
            // Read once: a handler may be removed on another thread, and there may be none.
            ClientHeartbeatHandler handler = ClientHeartbeatDelegate;
            if (handler != null)
            {
                handler(sender);
            }
            return GetHeartbeatSeconds();
        }

        static Func<object, int> GetSecondsAndEmitHeartbeatDelegate = GetSecondsAndEmitHeartbeat;        

        /// <summary>
        /// Passes this as the sender, so heartbeat subscribers can tell which session pinged.
        /// </summary>
        public Guid StartGetSecondsToNextAliveRequest()
        {
            return AddAsyncOperation( GetSecondsAndEmitHeartbeatDelegate.BeginInvoke(this, null, null) );
        }

        /// <summary>
        /// A handler that throws makes EndInvoke rethrow that exception here instead of returning
        /// the seconds.
        /// </summary>
        public int EndGetSecondsToNextAliveRequest(Guid asyncOperationID)
        {
            return GetSecondsAndEmitHeartbeatDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        /// <summary>
        /// Only the pathAccess credentials are forwarded to PermissionChecker. A null pathAccess
        /// throws on the worker and is reported when the End call runs.
        /// </summary>
        static bool CheckFolderWriteAccessibility(string path, NetCredentials pathAccess, NetCredentials writer)
        {
            return PermissionChecker.CheckFolderWriteAccessibility(path, pathAccess.Domain, pathAccess.User, pathAccess.Password);
        }        

        static Func< string, NetCredentials, NetCredentials, bool> CheckFolderWriteAccessibilityDelegate = CheckFolderWriteAccessibility;

        public Guid StartCheckFolderWriteAccessibility(string path, NetCredentials pathAccess, NetCredentials writer)
        {
            return AddAsyncOperation( CheckFolderWriteAccessibilityDelegate.BeginInvoke(path, pathAccess, writer, null, null) );
        }

        public bool EndCheckFolderWriteAccessibility(Guid asyncOperationID)
        {
            return CheckFolderWriteAccessibilityDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }        

        #endregion



        static SortedDictionary<Guid, AgentServicesHost> Sessions = new SortedDictionary<Guid, AgentServicesHost>();

        /// <summary>
        /// One store for every session's pending operations, keyed only by Guid. Any session
        /// holding an ID can query or end that operation.
        /// </summary>
        static AsyncOperationsHolder AsyncOperations = new AsyncOperationsHolder();

        /// <summary>
        /// Registers a started delegate call and returns the Guid the client must send back to the
        /// matching End method or to IsOperationComplete.
        /// </summary>
        static Guid AddAsyncOperation(IAsyncResult asyncOperation)
        {
            return AsyncOperations.AddAsyncOperation(asyncOperation);
        }

        /// <summary>
        /// Hands the ID to the holder's WaitAndRemoveAsyncOperation, and the returned IAsyncResult
        /// goes straight into EndInvoke. That IAsyncResult must come from the same delegate field
        /// the Start method used, or EndInvoke throws.
        /// </summary>
        static IAsyncResult WaitAndGetAsyncOperation(Guid asyncOperationID)
        {    
            return AsyncOperations.WaitAndRemoveAsyncOperation(asyncOperationID);
        }

        Guid SessionID = Guid.NewGuid();
        
        public void Dispose()
        {
            
        }        

        /// <summary>
        /// Non-blocking poll over the shared holder. Clients can loop on this until true so the
        /// following End call does not wait.
        /// </summary>
        public bool IsOperationComplete(Guid asyncOperationID)
        {
            return AsyncOperations.IsAsyncOperationComplete(asyncOperationID);
        }
        

        #region IFarmBrowsService Members

        /// <summary>
        /// Synchronous. It looks the farm up in LocalFarmManager by ID and replaces whatever farm
        /// this session had bound before. An unknown ID throws ApplicationException and leaves the
        /// previous binding in place.
        /// </summary>
        public void BindFarm(Guid farmID)
        {
            Farm openedFarm = LocalFarmManager.GetFarm(farmID);
            if (openedFarm == null)
                throw new ApplicationException("Service host cannot bind Farm by id. Cannot find Farm by id.");

            Farm = openedFarm;
        }

        /// <summary>
        /// The session's current farm. It stays null until BindFarm succeeds, and every browse,
        /// search, export and import path reads it through GetFarm.
        /// </summary>
        Client.Farm Farm;

        /// <summary>
        /// Guard used by all farm-dependent Start methods. Because it runs on the request thread
        /// before BeginInvoke, an unbound session gets the exception from the Start call itself,
        /// and no operation ID is created.
        /// </summary>
        private Client.Farm GetFarm()
        {
            if (Farm == null)
                throw new ApplicationException("Service host not binded to any opened Farm.");

            return Farm;
        }
        
        static FarmObject GetRoot(FarmBrowser browser)
        {            
            return browser.GetRoot();
        }

        /// <summary>
        /// Like every *Delegate field here, it is assigned once at type load and must not be
        /// reassigned while operations are pending, since End calls EndInvoke on the field's
        /// current instance.
        /// </summary>
        static Func<FarmBrowser, FarmObject> GetRootDelegate = GetRoot;

        /// <summary>
        /// GetFarm().GetBrowser() is evaluated before BeginInvoke, so the worker receives a ready
        /// browser and only the GetRoot call itself runs asynchronously.
        /// </summary>
        public Guid StartGetRoot()
        {
            return AddAsyncOperation( GetRootDelegate.BeginInvoke(GetFarm().GetBrowser(), null, null) );
        }

        public FarmObject EndGetRoot(Guid asyncOperationID)
        {
            return GetRootDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static FarmObjectCollection GetChildren(FarmBrowser browser, FarmObject parent)
        {
            return browser.GetChildren(parent);
        }

        static Func<FarmBrowser, FarmObject, FarmObjectCollection> GetChildrenDelegate = GetChildren;
        
        /// <summary>
        /// Same pattern as StartGetRoot. The parent object is passed through unchanged, and the
        /// browser decides what its children are.
        /// </summary>
        public Guid StartGetChildren(FarmObject parent)
        {
            return AddAsyncOperation( GetChildrenDelegate.BeginInvoke(GetFarm().GetBrowser(), parent, null, null) );
        }

        public FarmObjectCollection EndGetChildren(Guid asyncOperationID)
        {
            return GetChildrenDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static FarmObject GetParent(FarmBrowser browser, FarmObject child)
        {
            return browser.GetParent(child);
        }

        static Func<FarmBrowser, FarmObject, FarmObject> GetParentDelegate = GetParent;
        
        public Guid StartGetParent(FarmObject child)
        {
            return AddAsyncOperation( GetParentDelegate.BeginInvoke(GetFarm().GetBrowser(), child, null, null) );
        }

        public FarmObject EndGetParent(Guid asyncOperationID)
        {
            return GetParentDelegate.EndInvoke(WaitAndGetAsyncOperation(asyncOperationID));
        }

        static bool IsSiteContainObject(FarmBrowser browser, FarmObject webSiteObject, string objectServerRelativeUrl)
        {
            return browser.IsSiteContainObject(webSiteObject, objectServerRelativeUrl);
        }

        static Func<FarmBrowser, FarmObject, string, bool> IsSiteContainObjectDelegate = IsSiteContainObject;

        /// <summary>
        /// Asks the browser whether the object at the given server-relative URL belongs to the
        /// given site. The bool comes back from EndIsSiteContainObject.
        /// </summary>
        public Guid StartIsSiteContainObject(FarmObject webSiteObject, string objectServerRelativeUrl)
        {
            return AddAsyncOperation( IsSiteContainObjectDelegate.BeginInvoke(GetFarm().GetBrowser(), webSiteObject, objectServerRelativeUrl, null, null) );
        }

        public bool EndIsSiteContainObject(Guid asyncOperationID)
        {
            return IsSiteContainObjectDelegate.EndInvoke(WaitAndGetAsyncOperation(asyncOperationID));
        }

        static FarmObjectDetails GetDetails(FarmBrowser browser, FarmObject item)
        {
            return browser.GetDetails(item);
        }

        static Func< FarmBrowser, FarmObject, FarmObjectDetails> GetDetailsDelegate= GetDetails;
        
        public Guid StartGetDetails(FarmObject item)
        {
            return AddAsyncOperation( GetDetailsDelegate.BeginInvoke(GetFarm().GetBrowser(), item, null, null) );
        }

        public FarmObjectDetails EndGetDetails(Guid asyncOperationID)
        {
            return GetDetailsDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static FarmVersion GetFarmVersion(FarmBrowser browser)
        {
            return browser.GetVersion();
        }

        static Func<FarmBrowser, FarmVersion> GetFarmVersionDelegate = GetFarmVersion;
        
        /// <summary>
        /// Requires a bound farm like the other browse calls, because the version is read through
        /// that farm's browser.
        /// </summary>
        public Guid StartGetFarmVersion()
        {
            return AddAsyncOperation( GetFarmVersionDelegate.BeginInvoke(GetFarm().GetBrowser(), null, null) );
        }

        public FarmVersion EndGetFarmVersion(Guid asyncOperationID)
        {
            return GetFarmVersionDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        #endregion
                #region IFarmControlService Members

        /// <summary>
        /// Worker for StartOpenLocalFarm. It returns the new farm's Guid from LocalFarmManager,
        /// which the client then passes to BindFarm, BindExportService or BindImportService. The
        /// farmUser parameter does not reach LocalFarmManager.
        /// </summary>
        static Guid OpenLocalFarm(NetCredentials farmUser)
        {
            return LocalFarmManager.OpenLocalFarm();
        }

        static Func<NetCredentials, Guid> OpenLocalFarmDelegate = OpenLocalFarm;

        /// <summary>
        /// Needs no bound farm. This is one of the calls that produce the farm ID used for binding.
        /// </summary>
        public Guid StartOpenLocalFarm(NetCredentials farmUser)
        {
            return AddAsyncOperation( OpenLocalFarmDelegate.BeginInvoke(farmUser, null, null) );
        }

        public Guid EndOpenLocalFarm(Guid asyncOperationID)
        {
            return OpenLocalFarmDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        /// <summary>
        /// Opens a farm from an attached content database. Only the instance, database and instance
        /// credentials are forwarded, and the resulting farm ID is what EndOpenContentDatabaseFarm
        /// returns.
        /// </summary>
        static Guid OpenContentDatabaseFarm(NetCredentials farmUser, InstanceInfo databaseInstance, DatabaseInfo databaseInfo, Credentials instanceCredentials)
        {
            return LocalFarmManager.OpenFarmFromAttachedDatabase(databaseInstance, databaseInfo, instanceCredentials);
        }

        static Func<NetCredentials, InstanceInfo, DatabaseInfo, Credentials, Guid> OpenContentDatabaseFarmDelegate = OpenContentDatabaseFarm;
        
        public Guid StartOpenContentDatabaseFarm(NetCredentials farmUser, InstanceInfo databaseInstance, DatabaseInfo databaseInfo, Credentials instanceCredentials)
        {
            return AddAsyncOperation( OpenContentDatabaseFarmDelegate.BeginInvoke(farmUser, databaseInstance, databaseInfo, instanceCredentials, null, null) );
        }

        public Guid EndOpenContentDatabaseFarm(Guid asyncOperationID)
        {
            return OpenContentDatabaseFarmDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static void CloseFarm(Guid farmID)
        {
            LocalFarmManager.CloseFarm(farmID);
        }

        static Action<Guid> CloseFarmDelegate = CloseFarm;

        /// <summary>
        /// Closes the farm by ID in LocalFarmManager. The session's own Farm field is not touched
        /// here.
        /// </summary>
        public Guid StartCloseFarm(Guid farmID)
        {
            return AddAsyncOperation( CloseFarmDelegate.BeginInvoke(farmID, null, null) );
        }

        public void EndCloseFarm(Guid asyncOperationID)
        {
            CloseFarmDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        #endregion
        #region IFarmDownloadService Members

        /// <summary>
        /// Worker for file downloads. It asks the downloader for the stream described by the
        /// request.
        /// </summary>
        static AttachementStream GetFileStream(AttachementsDownloader downloader, AttachementStreamRequest streamRequest)
        {
            return downloader.GetFileStream(streamRequest);
        }

        static Func<AttachementsDownloader, AttachementStreamRequest, AttachementStream> GetFileStreamDelegate = GetFileStream;

        /// <summary>
        /// Rebinds the session to the request's farm on every call, so one session can download
        /// from different farms. The downloader is passed twice: once as the worker argument and
        /// once as the AsyncState, the last BeginInvoke argument, so EndGetFileStream can reach it
        /// from the IAsyncResult.
        /// </summary>
        public AsyncOperationID StartGetFileStream(AttachementStreamRequest streamRequest)
        {
            BindFarm(streamRequest.FarmID);
            AttachementsDownloader downloader = GetFarm().GetAttachementsDownloader();            
            // The Guid is wrapped in AsyncOperationID, and this contract expects that wrapper back
            // in EndGetFileStream.
            return new AsyncOperationID() { OperationID = AddAsyncOperation(GetFileStreamDelegate.BeginInvoke(downloader, streamRequest, null, downloader)) };
        }

        /// <summary>
        /// The operation is fetched before EndInvoke because its AsyncState, the downloader, is
        /// needed to register disposal.
        /// </summary>
        public AttachementStream EndGetFileStream(AsyncOperationID asyncOperationID)
        {
            IAsyncResult operation = WaitAndGetAsyncOperation(asyncOperationID.OperationID);
            // The downloader holds the stream open until the End reply carrying it has been sent.
            OperationContext.Current.OperationCompleted += delegate { ((IDisposable)operation.AsyncState).Dispose(); };
            // If the worker threw, EndInvoke rethrows here after the disposal handler has already
            // been attached.
            return GetFileStreamDelegate.EndInvoke( operation );
        }

        /// <summary>
        /// Each call opens a fresh channel on the stream search task and reads one next result from
        /// it.
        /// </summary>
        static StreamSearchResult GetNextFileStream(StreamSearchTask search)
        {            
            return search.CreateChannel().ReadNext();
        }

        static Func<StreamSearchTask, StreamSearchResult> GetNextFileStreamDelegate = GetNextFileStream;

        /// <summary>
        /// The search task is fetched from the shared SearchTasksHolder on the request thread by
        /// the search session ID that StartStreamSearch returned.
        /// </summary>
        public AsyncOperationID StartGetNextFileStream(NextAttachmentStreamRequest request)
        {            
            BindFarm(request.FarmID); // Ensure farm binded

            return new AsyncOperationID() { OperationID = AddAsyncOperation( GetNextFileStreamDelegate.BeginInvoke(SearchTasksHolder.GetStreamSearchTask(request.SearchSessionID), null, null) )};
        }

        /// <summary>
        /// Returns one StreamSearchResult per Start/End round trip. Clients repeat the pair to walk
        /// through the stream search.
        /// </summary>
        public StreamSearchResult EndGetNextFileStream(AsyncOperationID asyncOperationID)
        {
            return GetNextFileStreamDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID.OperationID) );
        }        

        #endregion
                #region IFarmExportService Members        

        /// <summary>
        /// Export and import need no binding of their own beyond the session farm. This is BindFarm
        /// under the export contract's name.
        /// </summary>
        public void BindExportService(Guid farmID)
        {
            BindFarm(farmID);
        }

        /// <summary>
        /// Lazily created per session and then reused for all export calls, so settings set through
        /// it persist between calls in the same session.
        /// </summary>
        Client.SiteCollectionExporter Exporter;

        /// <summary>
        /// Created from whichever farm is bound at first use. A later BindFarm to another farm
        /// leaves this exporter in place.
        /// </summary>
        private Client.SiteCollectionExporter GetExportProxy()
        {
            if (Exporter == null)
                Exporter = GetFarm().GetExporter();

            return Exporter;
        }

        /// <summary>
        /// Worker that reads the exporter's current settings. Like the other export workers, it
        /// runs on a pool thread with the proxy resolved beforehand.
        /// </summary>
        static ExportSettings GetExportSettings(SiteCollectionExporter exporter)
        {
            return exporter.GetSettings();
        }

        static Func<SiteCollectionExporter, ExportSettings> GetExportSettingsDelegate = GetExportSettings;

        public Guid StartGetExportSettings()
        {
            return AddAsyncOperation( GetExportSettingsDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public ExportSettings EndGetExportSettings(Guid asyncOperationID)
        {
            return GetExportSettingsDelegate.EndInvoke(WaitAndGetAsyncOperation(asyncOperationID));
        }

        static void SetExportSettings(SiteCollectionExporter exporter, ExportSettings settings)
        {
            exporter.SetSettings(settings);
        }

        static Action<SiteCollectionExporter, ExportSettings> SetExportSettingsDelegate = SetExportSettings;

        /// <summary>
        /// The settings object is handed to the worker as given, and EndSetExportSettings only
        /// reports completion or rethrows.
        /// </summary>
        public Guid StartSetExportSettings(ExportSettings settings)
        {
            return AddAsyncOperation( SetExportSettingsDelegate.BeginInvoke(GetExportProxy(), settings, null, null) );
        }

        public void EndSetExportSettings(Guid asyncOperationID)
        {
            SetExportSettingsDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static List<ExportObject> GetSuportedObjects(SiteCollectionExporter exporter, List<ExportObject> exportObjects)
        {
            return exporter.GetSuportedObjects(exportObjects);
        }

        static Func<SiteCollectionExporter, List<ExportObject>, List<ExportObject>> GetSuportedObjectsDelegate = GetSuportedObjects;

        public Guid StartGetSuportedObjects(List<ExportObject> exportObjects)
        {
            return AddAsyncOperation( GetSuportedObjectsDelegate.BeginInvoke(GetExportProxy(), exportObjects, null, null) );
        }

        public List<ExportObject> EndGetSuportedObjects(Guid asyncOperationID)
        {
            return GetSuportedObjectsDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static List<ExportObject> GetParentObjectsHierarchy(SiteCollectionExporter exporter, ExportObject exportObject)
        {
            return exporter.GetParentObjectsHierarchy(exportObject);
        }

        static Func<SiteCollectionExporter, ExportObject, List<ExportObject>> GetParentObjectsHierarchyDelegate= GetParentObjectsHierarchy;
        
        public Guid StartGetParentObjectsHierarchy(ExportObject exportObject)
        {
            return AddAsyncOperation( GetParentObjectsHierarchyDelegate.BeginInvoke(GetExportProxy(), exportObject, null, null) );
        }

        public List<ExportObject> EndGetParentObjectsHierarchy(Guid asyncOperationID)
        {
            return GetParentObjectsHierarchyDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        /// <summary>
        /// Named StartExport because it calls the exporter's Start. The matching service method is
        /// StartStartExport, following the Start&lt;Operation&gt; naming of every async pair here.
        /// </summary>
        static void StartExport(SiteCollectionExporter exporter)
        {
            exporter.Start();
        }

        static Action<SiteCollectionExporter> StartExportDelegate = StartExport;
        
        /// <summary>
        /// Completion of this pair means only that exporter.Start returned. Progress is then polled
        /// through IsExportRunning, IsExportFinished and the status and error calls.
        /// </summary>
        public Guid StartStartExport()
        {
            return AddAsyncOperation( StartExportDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public void EndStartExport(Guid asyncOperationID)
        {
            StartExportDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static void CancelExport(SiteCollectionExporter exporter)
        {
            exporter.Cancel();
        }

        static Action<SiteCollectionExporter> CancelExportDelegate = CancelExport;

        /// <summary>
        /// Cancels through the same cached exporter, so it affects the export this session started.
        /// </summary>
        public Guid StartCancelExport()
        {
            return AddAsyncOperation( CancelExportDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public void EndCancelExport(Guid asyncOperationID)
        {
            CancelExportDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static bool IsExportFinished(SiteCollectionExporter exporter)
        {
            return exporter.IsFinished();
        }

        static Func<SiteCollectionExporter, bool> IsExportFinishedDelegate = IsExportFinished;
        
        /// <summary>
        /// Polled alongside IsExportRunning. Each poll is itself an async Start/End pair.
        /// </summary>
        public Guid StartIsExportFinished()
        {
            return AddAsyncOperation( IsExportFinishedDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public bool EndIsExportFinished(Guid asyncOperationID)
        {
            return IsExportFinishedDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static bool IsExportRunning(SiteCollectionExporter exporter)
        {
            return exporter.IsRunning();
        }

        static Func<SiteCollectionExporter, bool> IsExportRunningDelegate = IsExportRunning;
        
        public Guid StartIsExportRunning()
        {
            return AddAsyncOperation( IsExportRunningDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public bool EndIsExportRunning(Guid asyncOperationID)
        {
            return IsExportRunningDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static DeploymentStatus GetLastExportStatus(SiteCollectionExporter exporter)
        {
            return exporter.GetLastStatus();
        }

        static Func<SiteCollectionExporter, DeploymentStatus> GetLastExportStatusDelegate = GetLastExportStatus;
        
        /// <summary>
        /// Returns the exporter's most recent status. GetLastExportError and GetAllExportErrors
        /// follow the same shape for errors.
        /// </summary>
        public Guid StartGetLastExportStatus()
        {
            return AddAsyncOperation( GetLastExportStatusDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public DeploymentStatus EndGetLastExportStatus(Guid asyncOperationID)
        {
            return GetLastExportStatusDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static DeploymentError GetLastExportError(SiteCollectionExporter exporter)
        {
            return exporter.GetLastError();
        }

        static Func<SiteCollectionExporter, DeploymentError> GetLastExportErrorDelegate = GetLastExportError;
        
        public Guid StartGetLastExportError()
        {
            return AddAsyncOperation( GetLastExportErrorDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public DeploymentError EndGetLastExportError(Guid asyncOperationID)
        {
            return GetLastExportErrorDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static List<DeploymentError> GetAllExportErrors(SiteCollectionExporter exporter)
        {
            return exporter.GetAllExportErrors();
        }

        static Func<SiteCollectionExporter, List<DeploymentError>> GetAllExportErrorsDelegate = GetAllExportErrors;
        
        /// <summary>
        /// Returns the exporter's full error list, while GetLastExportError returns only the latest
        /// one.
        /// </summary>
        public Guid StartGetAllExportErrors()
        {
            return AddAsyncOperation( GetAllExportErrorsDelegate.BeginInvoke(GetExportProxy(), null, null) );
        }

        public List<DeploymentError> EndGetAllExportErrors(Guid asyncOperationID)
        {
            return GetAllExportErrorsDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static ExportObject GetExportObject(SiteCollectionExporter exporter, FarmObject farmObject)
        {
            return exporter.GetExportObject(farmObject);
        }

        static Func<SiteCollectionExporter, FarmObject, ExportObject> GetExportObjectDelegate = GetExportObject;
        
        /// <summary>
        /// Maps a browsed FarmObject to the exporter's ExportObject. The result can be fed to
        /// GetParentObjectsHierarchy or GetSuportedObjects.
        /// </summary>
        public Guid StartGetExportObject(FarmObject farmObject)
        {
            return AddAsyncOperation( GetExportObjectDelegate.BeginInvoke(GetExportProxy(), farmObject, null, null) );
        }

        public ExportObject EndGetExportObject(Guid asyncOperationID)
        {
            return GetExportObjectDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        #endregion
                #region IFarmImportService Members


        /// <summary>
        /// Same as BindExportService. Import uses the session farm bound by BindFarm.
        /// </summary>
        public void BindImportService(Guid farmID)
        {
            BindFarm(farmID);
        }

        /// <summary>
        /// Per-session cached importer, created on first use by GetImportProxy and reused after
        /// that.
        /// </summary>
        Client.SiteCollectionImporter Importer;

        /// <summary>
        /// Like GetExportProxy, it builds the importer from the farm bound at first use and keeps
        /// it across later rebinds.
        /// </summary>
        private Client.SiteCollectionImporter GetImportProxy()
        {
            if (Importer == null)
                Importer = GetFarm().GetImporter();

            return Importer;
        }

        static ImportSettings GetImportSettings(SiteCollectionImporter importer)
        {
            return importer.GetSettings();
        }

        static Func<SiteCollectionImporter, ImportSettings> GetImportSettingsDelegate = GetImportSettings;

        public Guid StartGetImportSettings()
        {
            return AddAsyncOperation( GetImportSettingsDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }

        public ImportSettings EndGetImportSettings(Guid asyncOperationID)
        {
            return GetImportSettingsDelegate.EndInvoke(WaitAndGetAsyncOperation(asyncOperationID));
        }

        static void SetImportSettings(SiteCollectionImporter importer, ImportSettings settings)
        {
            importer.SetSettings(settings);
        }

        static Action<SiteCollectionImporter, ImportSettings> SetImportSettingsDelegate = SetImportSettings;

        /// <summary>
        /// The import settings are applied to the cached importer, so they carry over to the
        /// StartStartImport call made later in the same session.
        /// </summary>
        public Guid StartSetImportSettings(ImportSettings importSettings)
        {
            return AddAsyncOperation( SetImportSettingsDelegate.BeginInvoke(GetImportProxy(), importSettings, null, null) );
        }

        public void EndSetImportSettings(Guid asyncOperationID)
        {
            SetImportSettingsDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static void StartImport(SiteCollectionImporter importer)
        {
            importer.Start();
        }

        static Action<SiteCollectionImporter> StartImportDelegate = StartImport;
        
        /// <summary>
        /// End returns once importer.Start has returned. Progress is then followed through
        /// IsImportRunning, IsImportFinished and the status and error calls.
        /// </summary>
        public Guid StartStartImport()
        {
            return AddAsyncOperation( StartImportDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }

        public void EndStartImport(Guid asyncOperationID)
        {
            StartImportDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static void CancelImport(SiteCollectionImporter importer)
        {
            importer.Cancel();
        }

        static Action<SiteCollectionImporter> CancelImportDelegate = CancelImport;

        public Guid StartCancelImport()
        {
            return AddAsyncOperation( CancelImportDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }
        
        public void EndCancelImport(Guid asyncOperationID)
        {
            CancelImportDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static bool IsImportFinished(SiteCollectionImporter importer)
        {
            return importer.IsFinished();
        }

        static Func<SiteCollectionImporter, bool> IsImportFinishedDelegate= IsImportFinished;
        
        /// <summary>
        /// Import counterpart of StartIsExportFinished, polled through its own Start/End pair.
        /// </summary>
        public Guid StartIsImportFinished()
        {
            return AddAsyncOperation( IsImportFinishedDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }

        public bool EndIsImportFinished(Guid asyncOperationID)
        {
            return IsImportFinishedDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static bool IsImportRunning(SiteCollectionImporter importer)
        {
            return importer.IsRunning();
        }

        static Func<SiteCollectionImporter, bool> IsImportRunningDelegate = IsImportRunning;
        
        public Guid StartIsImportRunning()
        {
            return AddAsyncOperation( IsImportRunningDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }

        public bool EndIsImportRunning(Guid asyncOperationID)
        {
            return IsImportRunningDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static DeploymentStatus GetLastImportStatus(SiteCollectionImporter importer)
        {
            return importer.GetLastStatus();
        }

        static Func<SiteCollectionImporter, DeploymentStatus> GetLastImportStatusDelegate = GetLastImportStatus;
        
        /// <summary>
        /// Returns the importer's most recent deployment status through the usual Start/End pair.
        /// </summary>
        public Guid StartGetLastImportStatus()
        {
            return AddAsyncOperation( GetLastImportStatusDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }

        public DeploymentStatus EndGetLastImportStatus(Guid asyncOperationID)
        {
            return GetLastImportStatusDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static DeploymentError GetLastImportError(SiteCollectionImporter importer)
        {
            return importer.GetLastError();
        }

        static Func<SiteCollectionImporter, DeploymentError> GetLastImportErrorDelegate = GetLastImportError;
        
        public Guid StartGetLastImportError()
        {
            return AddAsyncOperation( GetLastImportErrorDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }

        public DeploymentError EndGetLastImportError(Guid asyncOperationID)
        {
            return GetLastImportErrorDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        static List<DeploymentError> GetAllImportErrors(SiteCollectionImporter importer)
        {
            return importer.GetAllImportErrors();
        }

        static Func<SiteCollectionImporter, List<DeploymentError>> GetAllImportErrorsDelegate = GetAllImportErrors;
        
        /// <summary>
        /// Returns the importer's full error list, while GetLastImportError returns only the latest
        /// one.
        /// </summary>
        public Guid StartGetAllImportErrors()
        {
            return AddAsyncOperation( GetAllImportErrorsDelegate.BeginInvoke(GetImportProxy(), null, null) );
        }

        public List<DeploymentError> EndGetAllImportErrors(Guid asyncOperationID)
        {
            return GetAllImportErrorsDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );
        }

        #endregion
                #region IFarmSearchService Members

        /// <summary>
        /// Static, so search tasks are shared across sessions and outlive the session that created
        /// them. The code here unregisters a task only in RemoveSearch.
        /// </summary>
        static SearchTaskHolder SearchTasksHolder = new SearchTaskHolder();

        /// <summary>
        /// Synchronous: the search is created on the bound farm and registered at once. The
        /// returned Guid is a search session ID, not an operation ID; it goes to
        /// StartReadSearchResults and RemoveSearch, not to IsOperationComplete.
        /// </summary>
        public Guid StartSearch(FarmObject root, List<String> substrings)
        {
            SearchTask search = GetFarm().Search(root, substrings);
            return SearchTasksHolder.AddSearchTask(search);
        }

        /// <summary>
        /// Creates a stream search and registers it in the same holder. Its ID is used by
        /// StartGetNextFileStream through NextAttachmentStreamRequest.SearchSessionID.
        /// </summary>
        public Guid StartStreamSearch(FarmObject root, List<String> substrings)
        {
            StreamSearchTask search = GetFarm().SearchStreams(root, substrings);
            return SearchTasksHolder.AddStreamSearchTask(search);
        }

        /// <summary>
        /// Removes a search by its session ID. The holder is static, so this is how a task started
        /// by StartSearch or StartStreamSearch gets dropped from it.
        /// </summary>
        public void RemoveSearch(Guid searchSessionID)
        {            
           SearchTasksHolder.RemoveTask(searchSessionID);
        }

        /// <summary>
        /// Worker that pulls a batch of results from the search task. count and quantum are passed
        /// through unchanged to ReadResults.
        /// </summary>
        static List<SearchResult> ReadSearchResults(SearchTask search, int count, TimeSpan quantum)
        {
            return search.ReadResults(count, quantum);
        }

        static Func<SearchTask, int, TimeSpan, List<SearchResult>> ReadSearchResultsDelegate = ReadSearchResults;

        /// <summary>
        /// The search task is looked up on the request thread, so a lookup failure surfaces from
        /// this Start call and not from the End call.
        /// </summary>
        public Guid StartReadSearchResults(int count, TimeSpan quantum, Guid searchSessionID)
        {
            return AddAsyncOperation( ReadSearchResultsDelegate.BeginInvoke(SearchTasksHolder.GetSearchTask(searchSessionID), count, quantum, null, null) );
        }

        /// <summary>
        /// Returns one batch per round trip. Clients repeat the Start/End pair to keep reading and
        /// call RemoveSearch when done.
        /// </summary>
        public List<SearchResult> EndReadSearchResults(Guid asyncOperationID)
        {
            return ReadSearchResultsDelegate.EndInvoke( WaitAndGetAsyncOperation(asyncOperationID) );            
        }

        #endregion
    }
}
