/*
 * Runs a SharePoint content export on a thread-pool thread and passes the SPExport events on to
 * subscribers of its own events. A caller constructs it with a FarmBrowser, may replace the
 * settings, then calls StartExport. The worker maps a network share when a user name is set,
 * converts the settings, and runs SPExport with elevated privileges, then raises
 * ExportCompletedHandler. Event subscriptions use lock-free compare-and-swap loops. ReportedError
 * is the state Export and StartExport share to report a failure only once. Helper methods choose
 * what to export: they replace versions and attachments by their parent items and walk up the
 * chain of list-level ancestors.
 */
namespace Zenbevel.Sharepoint.Deployment
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;
    using Zenbevel.Native;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Deployment;
    using Zenbevel.Trace;

    /// <summary>
    /// Receives a non-null delegate of the event's own type and invokes it; Fire uses it so that
    /// one null check serves every event delegate type.
    /// </summary>
    internal delegate void FireEvent<Handler> (Handler handler);
	public delegate void ExportCompleted();
	public delegate void ImportCompleted();

    public class FarmExport : IDisposable
    {
        /// <summary>
        /// Static, so every instance writes to the same trace source.
        /// </summary>
        static TraceSource Tracer = new TraceSource("Zenbevel.Sharepoint.Deployment.FarmExport");

        FarmBrowser FarmBrowser;
        ExportSettings Settings;
        /// <summary>
        /// The backing delegates stay null until a handler subscribes, which is why every raise
        /// goes through Fire's null check.
        /// </summary>
        EventHandler<DeploymentEventArgs> canceled;
        EventHandler<DeploymentEventArgs> completed;
        EventHandler<DeploymentErrorEventArgs> error;
        EventHandler<DeploymentEventArgs> progress;
        EventHandler<DeploymentEventArgs> started;
        ExportCompleted exportCompleted;
        /// <summary>
        /// Export sets this just before rethrowing, and StartExport compares the caught exception
        /// to it by reference to avoid a second fatal-error event.
        /// </summary>
        Exception ReportedError;
        /// <summary>
        /// Holds the percentage last traced. IsNeedToTrace resets it to 0 on a Started event and
        /// raises it in steps of at least 5.
        /// </summary>
        int LastTracedProgress;

        /// <summary>
        /// Each accessor reads the current delegate, builds a new combined one, and installs it
        /// with CompareExchange only if the field still holds the value it read. If another thread
        /// changed the field meanwhile, the loop retries, so concurrent adds and removes never lose
        /// a subscription. Delegates are immutable, so the snapshot stays valid while the new one
        /// is built.
        /// </summary>
        public event EventHandler<DeploymentEventArgs> CanceledEventHandler
        {
            add
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.canceled;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.canceled,
                        (EventHandler<DeploymentEventArgs>)Delegate.Combine(original, value),
                        original
                    )
                    !=
                    original
                );
            }

            // Delegate.Remove returns the original when the handler is not subscribed. The
            // exchange then writes back the same value and the loop ends after one pass.
            remove
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.canceled;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.canceled,
                        (EventHandler<DeploymentEventArgs>)Delegate.Remove(original, value),
                        original
                    )
                    !=
                    original
                );
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap subscription loop as CanceledEventHandler.
        /// </summary>
        public event EventHandler<DeploymentEventArgs> CompletedEventHandler
        {
            add
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.completed;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.completed,
                        (EventHandler<DeploymentEventArgs>)Delegate.Combine(original, value),
                        original
                    )
                    !=
                    original
                );
            }

            remove
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.completed;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.completed,
                        (EventHandler<DeploymentEventArgs>)Delegate.Remove(original, value),
                        original
                    )
                    !=
                    original
                );
            }
        }

		/// <summary>
		/// Receives the SPExport error events and the FatalError events this class creates for
		/// exceptions.
		/// </summary>
		public event EventHandler<DeploymentErrorEventArgs> ErrorEventHandler
        {
            add
            {
                EventHandler<DeploymentErrorEventArgs> original;

                do
                {
                    original = this.error;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentErrorEventArgs>>
                    (
                        ref this.error,
                        (EventHandler<DeploymentErrorEventArgs>)Delegate.Combine(original, value),
                        original
                    )
                    !=
                    original
                );
            }

            remove
            {
                EventHandler<DeploymentErrorEventArgs> original;

                do
                {
                    original = this.error;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentErrorEventArgs>>
                    (
                        ref this.error,
                        (EventHandler<DeploymentErrorEventArgs>)Delegate.Remove(original, value),
                        original
                    )
                    !=
                    original
                );
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap subscription loop as CanceledEventHandler.
        /// </summary>
        public event EventHandler<DeploymentEventArgs> ProgressEventHandler
        {
            add
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.progress;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.progress,
                        (EventHandler<DeploymentEventArgs>)Delegate.Combine(original, value),
                        original
                    )
                    !=
                    original
                );
            }

            remove
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.progress;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.progress,
                        (EventHandler<DeploymentEventArgs>)Delegate.Remove(original, value),
                        original
                    )
                    !=
                    original
                );
            }
        }

        /// <summary>
        /// Uses the same compare-and-swap subscription loop as CanceledEventHandler.
        /// </summary>
        public event EventHandler<DeploymentEventArgs> StartedEventHandler
        {
            add
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.started;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.started,
                        (EventHandler<DeploymentEventArgs>)Delegate.Combine(original, value),
                        original
                    )
                    !=
                    original
                );
            }

            remove
            {
                EventHandler<DeploymentEventArgs> original;

                do
                {
                    original = this.started;
                }
                while
                (
                    Interlocked.CompareExchange<EventHandler<DeploymentEventArgs>>
                    (
                        ref this.started,
                        (EventHandler<DeploymentEventArgs>)Delegate.Remove(original, value),
                        original
                    )
                    !=
                    original
                );
            }
        }

        /// <summary>
        /// Raised with no arguments at the end of every StartExport run, whether it succeeded or
        /// failed, so it is the only signal that the background work has finished.
        /// </summary>
        public event ExportCompleted ExportCompletedHandler
        {
            add
            {
                ExportCompleted original;

                do
                {
                    original = this.exportCompleted;
                }
                while
                (
                    Interlocked.CompareExchange<ExportCompleted>
                    (
                        ref this.exportCompleted,
                        (ExportCompleted)Delegate.Combine(original, value),
                        original
                    )
                    !=
                    original
                );
            }

            remove
            {
                ExportCompleted original;

                do
                {
                    original = this.exportCompleted;
                }
                while
                (
                    Interlocked.CompareExchange<ExportCompleted>
                    (
                        ref this.exportCompleted,
                        (ExportCompleted)Delegate.Remove(original, value),
                        original
                    )
                    !=
                    original
                );
            }
        }

        /// <summary>
        /// When the export settings type has an UnattachedContentDatabase property, the browser
        /// must be a FarmBrowserImpl: the as cast in SetUnattachedContentDatabase otherwise gives
        /// null and the call on it throws.
        /// </summary>
        public FarmExport(FarmBrowser farmBrowser)
        {
            this.FarmBrowser  = farmBrowser;
            // The defaults are built once here. SetSettings replaces the whole object and does not
            // merge with them.
            this.Settings     = GetDefaultSettings();
            this.LastTracedProgress = 0;
        }

        /// <summary>
        /// Starts from a converted default SPExportSettings, so any field not overridden below
        /// keeps the SharePoint default. It then forces a compressed full export with security and
        /// all versions. Example: with temp path T the log goes to T combined with
        /// "aspe_export.log".
        /// </summary>
        private ExportSettings GetDefaultSettings()
        {
            var ret = SettingsConverter.Convert(new SPExportSettings());
            ret.IncludeSecurity       = IncludeSecurity.All;
            ret.FileCompression       = true;
            ret.BaseFileName          = "aspe_exported_data.cmp";
            // Writes to the process temp folder and logs to a file beside the package unless
            // settings are replaced.
            ret.FileLocation          = System.IO.Path.GetTempPath();
            ret.LogFilePath           = System.IO.Path.Combine(ret.FileLocation, "aspe_export.log");
            // An empty credential has no user name, so StartExport does not map a share for the
            // default settings.
            ret.FileLocationCredentials = new NetworkCredential();
            ret.HaltOnNonfatalError   = false;
            ret.HaltOnWarning         = false;
            ret.LogExportObjectsTable = false;
            ret.ExportMethod          = ExportMethodType.ExportAll;
            ret.OverwriteExistingDataFile = true;
            ret.ExportPublicSchema    = true;
            ret.IncludeVersions       = IncludeVersions.All;
            ret.ExcludeDependencies   = true;
            return ret;
        }

        /// <summary>
        /// Stores the reference as given. The worker reads it when the export runs, so later
        /// changes to the object still apply. A null here makes StartExport throw on the worker
        /// thread, and that exception is reported as a fatal error.
        /// </summary>
        public void SetSettings(ExportSettings settings)
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Returns the live instance, so changing it in place changes what the next StartExport
        /// uses.
        /// </summary>
        public ExportSettings GetSettings()
        {
            return this.Settings;
        }

        /// <summary>
        /// Keeps input order but replaces each version or attachment with its parent's export item,
        /// because these kinds are exported through their parent. Example: [version of document D,
        /// attachment of item I, list L] becomes [D, I, L]. Duplicates are dropped only when adding
        /// a parent. An item passed in directly is added even if it is already present.
        /// </summary>
        public List<ExportItem> GetSupportedExportItems(List<ExportItem> exportItems)
        {
            var supportedItems = new List<ExportItem>();

            foreach (var item in exportItems)
            {
                if (item.FarmItem.ItemType == FarmItemType.DocumentLibraryItemVersion ||
                    item.FarmItem.ItemType == FarmItemType.ListItemAttachment)
                {

                    var parentItem = FarmBrowser.GetParentItem(item.FarmItem.Uri);

                    // Checks against everything collected so far, including items passed in
                    // directly. A parent that appeared earlier in the input is therefore not added
                    // again.
                    if (!IsCollectionContainItem(supportedItems, parentItem))
                    {                        
                        supportedItems.Add(FarmBrowser.GetExportItem(parentItem));
                    }
                }
                else 
                {
                    supportedItems.Add(item);
                }
            
            }

            return supportedItems;
        }

        /// <summary>
        /// Returns ancestors nearest first, without the item itself. Example: for a document inside
        /// a library folder the result is [folder, library]. The walk stops at the first ancestor
        /// that is not list-level, such as the web.
        /// </summary>
        public List<ExportItem> GetParentObjectsHierarchy(ExportItem exportItem)
        {
            List<ExportItem> parentObjects = new List<ExportItem>();

            AppendParentObjectsHierarchy(exportItem, parentObjects);

            return parentObjects;
        }

        /// <summary>
        /// Looks the property up by reflection, so on an object model without it nothing is set.
        /// Nothing is set either when the browser has no content database.
        /// </summary>
        void SetUnattachedContentDatabase(SPExportSettings exportSettings)
        {
            var prop = typeof(SPExportSettings).GetProperty("UnattachedContentDatabase");
            if (prop != null)
            {
                var contentDatabase = (FarmBrowser as FarmBrowserImpl).GetSPContentDatabase();
                if (contentDatabase != null)
                {
                    Tracer.TraceInformation("Set unattached content database to SPExportSettings.");
                    prop.SetValue(exportSettings, contentDatabase, null);
                }
            }
        }

        /// <summary>
        /// Two items match only when type, server-relative URL and name are all equal. String == is
        /// an ordinal, case-sensitive comparison, so URLs that differ only in case count as
        /// different items.
        /// </summary>
        bool IsCollectionContainItem(List<ExportItem> exportItems, FarmItem soughtFarmItem)
        {
            foreach (ExportItem item in exportItems)
            {
                if (item.FarmItem.ItemType == soughtFarmItem.ItemType && 
                    item.FarmItem.ServerRelativeUrl == soughtFarmItem.ServerRelativeUrl &&
                    item.FarmItem.Name == soughtFarmItem.Name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Recursion depth equals the number of consecutive list-level ancestors. Each level costs
        /// one GetParentItem and one GetExportItem call on the browser.
        /// </summary>
        private void AppendParentObjectsHierarchy(ExportItem exportItem, List<ExportItem> parentObjects)
        {
            var parentFarmItem = this.FarmBrowser.GetParentItem(exportItem.FarmItem.Uri);
            if (IsExportableItem(parentFarmItem))
            {
                var parentItem = this.FarmBrowser.GetExportItem(parentFarmItem);
                parentObjects.Add(parentItem);

                AppendParentObjectsHierarchy(parentItem, parentObjects);
            }
        }

        /// <summary>
        /// Accepts only list-level kinds. Unknown and the kinds from Farm to Web are excluded,
        /// which ends the parent walk at the web.
        /// </summary>
        bool IsExportableItem(FarmItem item)
        {
            return item.ItemType == FarmItemType.List ||
                item.ItemType == FarmItemType.ListItem ||
                item.ItemType == FarmItemType.ListItemAttachment ||
                item.ItemType == FarmItemType.DocumentLibrary ||
                item.ItemType == FarmItemType.DocumentLibraryFolder ||
                item.ItemType == FarmItemType.DocumentLibraryItem ||
                item.ItemType == FarmItemType.DocumentLibraryItemVersion;
        }

        /// <summary>
        /// Any failure is traced and rethrown unchanged. It then passes through Export, which does
        /// not report it, to StartExport's catch, which raises the FatalError event.
        /// </summary>
        private SPExportSettings GetSPExportSettings()
        {
            SPExportSettings exportSettings = null;
            try
            {
                Tracer.TraceInformation("Prepare SPExportSettings.");

                // The conversion runs again on every export, so settings changed between runs take
                // effect.
                exportSettings = SettingsConverter.Convert(Settings);
                SetUnattachedContentDatabase(exportSettings);

                TraceSPExportSettings(exportSettings);

                Tracer.TraceInformation("SPExportSettings successfully prepared.");
            }
            catch (Exception e)
            {
                Tracer.TraceEvent(TraceEventType.Error, 0, "Preparing SPExportSettings failed:\n" + e.ToString());
                throw;
            }

            return exportSettings;
        }
        
        /// <summary>
        /// Returns at once and does the work on a pool thread; only ExportCompletedHandler tells
        /// the caller when it has finished. Calls are not serialized, so overlapping runs share
        /// ReportedError, LastTracedProgress and the event fields.
        /// </summary>
        public void StartExport()
        {
            ThreadPool.QueueUserWorkItem(x => {
                try
                {
                    using (new ActivityScopeTracer(Tracer, string.Format("Exporting farm objects: {0}",DateTime.Now.ToString())))
                    {
                        var credentials = this.Settings.FileLocationCredentials;

                        // A share is mapped only when a user name is given. The connection object
                        // stays alive for the whole export and is disposed after it, even if the
                        // export throws.
                        if (credentials != null && !string.IsNullOrEmpty(credentials.UserName))
                        {
                            using (var connection = new WNetAddConnection(this.Settings.FileLocation,
                                                                          credentials.Domain,
                                                                          credentials.UserName,
                                                                          credentials.Password))
                                ExportWithElevatedPrivileges();
                        }
                        else
                            ExportWithElevatedPrivileges();
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are traced and swallowed here, so callers learn of failure only
                    // through the error event; a failure the run has not reported itself, such as
                    // preparing the settings or mapping the share, is reported here.
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Exported failed:\n" + e.ToString());
                    // A reference comparison: an exception Export already reported and rethrew is
                    // not reported twice.
                    if (e != this.ReportedError)
                        Fire(this.error, handler => handler(this, new DeploymentErrorEventArgs(DeploymentErrorType.FatalError, e.Message, "")));
                }
                // Raised after both success and failure, and only when a handler is subscribed.
                Fire(this.exportCompleted, handler => handler());
            });
        }        

        /// <summary>
        /// The delegate runs under the elevated identity SharePoint provides. Converting the
        /// settings, building SPExport and running it therefore all happen elevated.
        /// </summary>
        private void ExportWithElevatedPrivileges()
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                Export();
            });
        }

        void Export()
        {
            // Settings are built before the export object; a settings failure propagates without
            // raising the error event here, and StartExport reports it.
            using (var export = new SPExport(GetSPExportSettings()))
            {
                try
                {
                    // Handlers are attached before Run, so the Started event and the first
                    // progress events are not missed.
                    SetupExportEventHandlers(export);

                    Tracer.TraceInformation("Starting export...");
                    export.Run();
                    // This only means Run did not throw. Nonfatal errors and warnings may still
                    // have been raised through the error event.
                    Tracer.TraceInformation("Export completed without exceptions.");
                }
                catch (Exception e)
                {
                    var args = new DeploymentErrorEventArgs(DeploymentErrorType.FatalError, e.Message, "");
                    // Turns any exception from the run into a fatal error event before rethrowing,
                    // and marks it reported so that StartExport does not report it again.
                    this.ReportedError = e;
                    Fire(this.error, handler => handler(this, args));
                    throw;
                }
            }
        }

        /// <summary>
        /// Each SPExport event is passed on with converted arguments and this instance as the
        /// sender. The status tracer is then subscribed to this class's own events. It is not
        /// subscribed to errors, so errors are traced only by the catch blocks.
        /// </summary>
        void SetupExportEventHandlers(SPExport export)
        {
            export.Canceled += (o, e) => Fire(this.canceled, handler => handler(this, ArgsConverter.Convert(e)));
            export.Completed += (o, e) => Fire(this.completed, handler => handler(this, ArgsConverter.Convert(e)));
            export.Error += (o, e) => Fire(this.error, handler => handler(this, ArgsConverter.Convert(e)));
            export.ProgressUpdated += (o, e) => Fire(this.progress, handler => handler(this, ArgsConverter.Convert(e)));
            export.Started += (o, e) => Fire(this.started, handler => handler(this, ArgsConverter.Convert(e)));

            this.CanceledEventHandler          += OnDeploymentStatus;
            this.CompletedEventHandler         += OnDeploymentStatus;
            this.ProgressEventHandler          += OnDeploymentStatus;
            this.StartedEventHandler           += OnDeploymentStatus;
        }

        /// <summary>
        /// The delegate arrives as a parameter, so handlers added or removed after the call do not
        /// change this invocation. With no subscribers nothing happens.
        /// </summary>
        void Fire<Handler>(Handler handler, FireEvent<Handler> fireEvent)
        {
            var threadSafeHandler = handler;

            if (threadSafeHandler != null)
            {
                fireEvent(threadSafeHandler);
            }
        }
        
        public void CancelExport()
        {
        }

        /// <summary>
        /// Writes every public property of the converted settings, read through TypeDescriptor, to
        /// a single trace entry.
        /// </summary>
        void TraceSPExportSettings(SPExportSettings settings)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("{0}\n", "Export settings details:");

            foreach (System.ComponentModel.PropertyDescriptor desc in System.ComponentModel.TypeDescriptor.GetProperties(settings))
            {
                var key = desc.Name;
                var value = desc.GetValue(settings);
                sb.AppendFormat("{0:20}: {1}\n", key, value);
            }

            Tracer.TraceInformation(sb.ToString());
        }

        /// <summary>
        /// Runs once for each status event from the export. IsNeedToTrace limits how many progress
        /// updates are written.
        /// </summary>
        void OnDeploymentStatus(object o, DeploymentEventArgs e)
        {
            if (IsNeedToTrace(e))
            {
                Tracer.TraceEvent(TraceEventType.Information,0,
                    "Export status: Object total: {0},  Objects processed: {1}, Status: {2}",
                    e.ObjectsTotal, e.ObjectsProcessed, e.Status.ToString());
            }
        }

        /// <summary>
        /// Events that are not InProgress, such as Completed or Canceled, are always traced.
        /// Example: with 200 objects, 9 processed gives 4.5, which Convert.ToInt32 rounds to even,
        /// giving 4. That is below 0 + 5, so it is skipped. At 10 processed the value is 5, so it
        /// is traced and the next trace needs at least 10.
        /// </summary>
        bool IsNeedToTrace(DeploymentEventArgs e)
        {
            // Trace only 5%, 10%, etc progress due to spamming
            if (e.IsStarted())
            {
                LastTracedProgress = 0;
            }

            // The zero check matters because 0/0 gives NaN, and Convert.ToInt32 throws
            // OverflowException on NaN.
            if (e.IsInProgress() && e.ObjectsTotal > 0)
            {
                double processed = e.ObjectsProcessed;
                double total = e.ObjectsTotal;
                int progress = Convert.ToInt32(((processed/total)*100));

                if (progress < (LastTracedProgress + 5))
                    return false;

                LastTracedProgress = progress;
            }

            return true;
        }

        public void Dispose()
        {
        }
    }
}
