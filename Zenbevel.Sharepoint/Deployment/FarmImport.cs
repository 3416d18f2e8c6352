/*
 * Runs a SharePoint content-migration import on a thread-pool thread and passes the import's
 * events on to subscribers of FarmImport. StartImport queues the work, maps the package share when
 * a user name is supplied, and elevates privileges. It then converts the stored ImportSettings
 * into SPImportSettings through SettingsConverter, runs SPImport, and finally deletes the package
 * files. SPImport's events are wrapped into this library's event args and raised again through
 * Fire, while OnStarted renames and clears target objects before content is written. The
 * ReportedError field is shared by the inner and outer catch blocks so that one failure is
 * reported to ErrorEventHandler once.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;

using Zenbevel.Native;
using Zenbevel.Trace;
using Zenbevel.Sharepoint.Common;
using EnumConverter = Zenbevel.Sharepoint.Common.EnumConverter;
using File = System.IO.File;


namespace Zenbevel.Sharepoint.Deployment
{
    /// <summary>
    /// Holds the import settings between calls. They start from SharePoint's own import defaults
    /// with local overrides, and can be replaced with SetSettings or changed through the instance
    /// that GetSettings returns.
    /// </summary>
    public class FarmImport : IDisposable
    {
        /// <summary>
        /// Event “FarmImport.CanceledEventHandler” based on SPImport.Canceled
        /// </summary>
        public event EventHandler<DeploymentEventArgs> CanceledEventHandler;
        /// <summary>
        /// Event “FarmImport.CompletedEventHandler” based on SPImport.Completed
        /// </summary>
        public event EventHandler<DeploymentEventArgs> CompletedEventHandler;
        /// <summary>
        /// Event “FarmImport.ErrorEventHandler” based on SPImport.Error
        /// </summary>
        public event EventHandler<DeploymentErrorEventArgs> ErrorEventHandler;
        /// <summary>
        /// Event “FarmImport.ProgressEventHandler” based on SPImport.ProgressUpdated
        /// </summary>
        public event EventHandler<DeploymentEventArgs> ProgressEventHandler;
        /// <summary>
        /// Event “FarmImport.StartedEventHandler” based on SPImport.Started
        /// </summary>
        public event EventHandler<DeploymentEventArgs> StartedEventHandler;
        /// <summary>
        /// Event "FarmImport.ObjectImportedHandler" is raised every time an object is imported.
        /// </summary>
        public event EventHandler<DeploymentImportedEventArgs> ObjectImportedHandler;
        /// <summary>
        /// Event Import completed.
        /// </summary>
        public event ImportCompleted ImportCompletedHandler;

        /// <summary>
        /// Static, so trace output from every instance goes to one source name.
        /// </summary>
        private static TraceSource Tracer = new TraceSource("Zenbevel.Sharepoint.Deployment.FarmImport");
        /// <summary>
        /// Resolves the settings' RootObject into an export item, whose URL becomes the import
        /// target.
        /// </summary>
        private FarmBrowser FarmBrowser = null;
        private ImportSettings Settings = null;
        /// <summary>
        /// Set by Import just before it rethrows, then compared by reference in the StartImport
        /// worker's catch so the same exception is not raised on ErrorEventHandler a second time.
        /// It is not cleared between runs.
        /// </summary>
        private Exception ReportedError = null;

        public FarmImport(FarmBrowser farmBrowser)
        {
            this.FarmBrowser = farmBrowser;
            // Settings are usable as soon as the instance exists, so StartImport works without a
            // prior SetSettings call.
            this.Settings = GetDefaultSettings();
        }

        private ImportSettings GetDefaultSettings()
        {
            // Starts from a fresh SPImportSettings, so every property not overridden below keeps
            // SharePoint's default value.
            var defaults = SettingsConverter.Convert(new SPImportSettings());

            defaults.IncludeSecurity = IncludeSecurity.All;
            defaults.FileCompression = true;
            // RemoveSourceFile later deletes files that match this name's stem, for example
            // aspe_exported_data*.* in the temp folder.
            defaults.BaseFileName = @"aspe_exported_data.cmp";
            // Both the package and the import log file default to the machine's temp folder.
            defaults.FileLocation = Path.GetTempPath();
            // With a temp folder of C:\Temp\ this gives C:\Temp\aspe_import.log. Because that name
            // does not start with aspe_exported_data, RemoveSourceFile leaves the log in place.
            defaults.LogFilePath = Path.Combine(defaults.FileLocation, "aspe_import.log");
            // An empty credential has an empty UserName, so StartImport skips mapping the share
            // until a user name is supplied.
            defaults.FileLocationCredentials = new NetworkCredential();
            defaults.HaltOnNonfatalError = false;
            defaults.HaltOnWarning = false;

            defaults.SuppressAfterEvents = true;
            defaults.IgnoreWebParts = false;
            defaults.RetainObjectIdentity = false;
            defaults.UpdateVersions = UpdateVersions.Append;
            defaults.UserInfoDateTime = UserInfoDateTimeOption.ImportAll;

            return defaults;
        }

        /// <summary>
        /// Replaces the whole settings object. OnStarted reads Settings again while an import runs,
        /// so a call made during a run can be seen by that run.
        /// </summary>
        public void SetSettings(ImportSettings settings)
        {
            this.Settings = settings;
        }

        /// <summary>
        /// Returns the live instance rather than a copy, so changes made to it affect the next
        /// conversion.
        /// </summary>
        public ImportSettings GetSettings()
        {
            return this.Settings;
        }

        /// <summary>
        /// Builds a new SPImportSettings on each call. Both Import and OnStarted call it, so each
        /// sees the settings as they are at that moment.
        /// </summary>
        private SPImportSettings GetSPImportSettings()
        {
            SPImportSettings spSettings = null;

            try
            {
                spSettings = SettingsConverter.Convert(this.Settings, this.FarmBrowser);
            }
            catch (Exception ex)
            {
                // A conversion failure is traced here and then rethrown unchanged to the caller.
                Tracer.TraceEvent(TraceEventType.Error, 0, "Preparing SPImportSettings failed:\n{0}", ex.ToString());

                throw;
            }

            return spSettings;
        }

        public void StartImport()
        {
            // StartImport returns at once and the import runs on a thread-pool thread, which is
            // also the thread that raises ImportCompletedHandler at the end.
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // The activity scope spans mapping the share and the whole import, and its
                    // name includes the start time.
                    using (new ActivityScopeTracer(Tracer, String.Format("Import farm objects: {0}", DateTime.Now.ToString())))
                    {
                        NetworkCredential networkCredential = this.Settings.FileLocationCredentials;
                        // A null credential, or one with an empty UserName, imports without
                        // mapping. With the default new NetworkCredential() this branch is
                        // skipped.
                        if (networkCredential != null && !string.IsNullOrEmpty(networkCredential.UserName))
                        {
                            // The connection to FileLocation exists only while the import runs. It
                            // is released when the using block ends, on failure as well.
                            using (WNetAddConnection netConnection = new WNetAddConnection(this.Settings.FileLocation, networkCredential.Domain, networkCredential.UserName, networkCredential.Password))
                            {
                                ImportWithElevatedPrivileges();
                            }
                        }
                        else
                        {
                            ImportWithElevatedPrivileges();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Tracer.TraceEvent(TraceEventType.Error, 0, "Import failed:\n{0}", ex.ToString());
                    // A failure that Import has not reported itself, such as preparing the
                    // settings or mapping the share, is reported here as a fatal error.
                    if (ex != this.ReportedError)
                    {
                        Fire(ErrorEventHandler, delegate(EventHandler<DeploymentErrorEventArgs> threadSafeHandler) { threadSafeHandler(this, new DeploymentErrorEventArgs(DeploymentErrorType.FatalError, ex.Message, String.Empty)); });
                    }
                }

                // This is reached after both success and failure, because the catch above swallows
                // the exception after logging it. Listeners therefore cannot tell the outcome from
                // this call alone and need the Error or Completed events for that. It is raised
                // only when a handler is subscribed.
                Fire(ImportCompletedHandler, delegate(ImportCompleted handler) { handler(); });
            });
        }

        private void ImportWithElevatedPrivileges()
        {
            // Import runs inside the elevated delegate, so settings conversion and SPImport.Run
            // execute with elevated privileges.
            SPSecurity.RunWithElevatedPrivileges(delegate { Import(); });
        }

        private void Import()
        {
            Tracer.TraceInformation("Prepare SPImportSettings.");
            // Conversion happens outside the try below. A failure here therefore skips
            // RemoveSourceFile and reaches the StartImport catch without setting ReportedError,
            // and it is reported there as a fatal error.
            SPImportSettings spSettings = GetSPImportSettings();
            Tracer.TraceInformation("SPImportSettings successfully prepared.");

            // Every SPImportSettings property is logged before the run.
            TraceSPImportSettings(spSettings);

            try
            {
                // A new SPImport is created, and handlers are attached, on each run; it is
                // disposed when the run ends.
                using (SPImport import = new SPImport(spSettings))
                {
                    // Handlers are attached before Run so that they receive the events Run raises.
                    SetupImportEventHandlers(import);

                    Tracer.TraceInformation("Starting import...");
                    import.Run();
                    Tracer.TraceInformation("Import completed without exceptions.");
                }
            }
            catch (Exception ex)
            {
                DeploymentErrorEventArgs de = new DeploymentErrorEventArgs(DeploymentErrorType.FatalError, ex.Message, String.Empty);
                // Recording the exception before firing lets the outer catch recognise it by
                // reference, since throw passes the same object up.
                this.ReportedError = ex;
                Fire(ErrorEventHandler, delegate(EventHandler<DeploymentErrorEventArgs> threadSafeHandler) { threadSafeHandler(this, de); });

                // The error is first reported to subscribers as a fatal error, then rethrown so
                // the outer worker catch logs it too, without reporting it again.
                throw;
            }
            finally
            {
                // Runs after both success and failure once spSettings exists, so the package files
                // are deleted even when the import fails.
                RemoveSourceFile(spSettings);
            }
        }

        private void RemoveSourceFile(SPImportSettings settings)
        {
            // The pattern is the base file name's stem followed by *.*. With
            // aspe_exported_data.cmp it is aspe_exported_data*.*, which matches the package and
            // any other file in FileLocation whose name starts with that stem.
            string[] files = Directory.GetFiles(settings.FileLocation, String.Format("{0}*.*", Path.GetFileNameWithoutExtension(settings.BaseFileName)));

            foreach (string f in files)
            {
                try
                {
                    // A file that cannot be deleted is logged as a warning and the loop moves on.
                    // One locked file therefore does not stop the rest of the cleanup or replace
                    // the import's own exception.
                    File.Delete(f);
                }
                catch (Exception ex)
                {
                    Tracer.TraceEvent(TraceEventType.Warning, 0, "Cannot delete source import file after import:\n{0}", ex.ToString());
                }
            }
        }

        /// <summary>
        /// Each SPImport event is passed on to the matching public event, with its arguments
        /// converted by ArgsConverter, and Started and ObjectImported also get local handlers.
        /// Handlers on one event are called in the order they are added here, so
        /// StartedEventHandler subscribers run before OnStarted.
        /// </summary>
        private void SetupImportEventHandlers(SPImport import)
        {
            import.Canceled += delegate(object o, SPDeploymentEventArgs e) { Fire(CanceledEventHandler, delegate(EventHandler<DeploymentEventArgs> threadSafeHandler) { threadSafeHandler(this, ArgsConverter.Convert(e)); }); };
            import.Completed += delegate(object o, SPDeploymentEventArgs e) { Fire(CompletedEventHandler, delegate(EventHandler<DeploymentEventArgs> threadSafeHandler) { threadSafeHandler(this, ArgsConverter.Convert(e)); }); };

            import.Error += delegate(object o, SPDeploymentErrorEventArgs e) { Fire(ErrorEventHandler, delegate(EventHandler<DeploymentErrorEventArgs> threadSafeHandler) { threadSafeHandler(this, ArgsConverter.Convert(e)); }); };
            import.ProgressUpdated += delegate(object o, SPDeploymentEventArgs e) { Fire(ProgressEventHandler, delegate(EventHandler<DeploymentEventArgs> threadSafeHandler) { threadSafeHandler(this, ArgsConverter.Convert(e)); }); };
            import.Started += delegate(object o, SPDeploymentEventArgs e) { Fire(StartedEventHandler, delegate(EventHandler<DeploymentEventArgs> threadSafeHandler) { threadSafeHandler(this, ArgsConverter.Convert(e)); }); };

            import.ObjectImported += delegate(object o, SPObjectImportedEventArgs e) { Fire(ObjectImportedHandler, delegate(EventHandler<DeploymentImportedEventArgs> threadSafeHandler) { threadSafeHandler(this, ArgsConverter.Convert(e)); }); };
            import.Started += new EventHandler<SPDeploymentEventArgs>(OnStarted);
            import.ObjectImported += new EventHandler<SPObjectImportedEventArgs>(OnImported);

            import.ProgressUpdated += new EventHandler<SPDeploymentEventArgs>(OnProgressUpdated);

            // These add OnDeploymentStatus to the instance's own events on every call, so each
            // further import on the same instance adds another subscription and traces the status
            // line once more.
            this.CanceledEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            this.CompletedEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            this.ProgressEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            this.StartedEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
        }

        /// <summary>
        /// Runs when SPImport raises Started and prepares the target site, using a freshly
        /// converted copy of the settings.
        /// </summary>
        void OnStarted(object sender, SPDeploymentEventArgs args)
        {
            SPImportSettings spSettings = GetSPImportSettings();

            // The site is opened at SiteUrl, which comes from the root item's URL, and is disposed
            // when the handler returns.
            using (SPSite site = new SPSite(spSettings.SiteUrl))
            {
                FarmImportPreprocessor importPreprocessor = new FarmImportPreprocessor(args, this.FarmBrowser, spSettings);
                {
                    SPImportObjectCollection importObjects = args.RootObjects;
                    foreach (SPImportObject importObject in importObjects)
                    {
                        // A root-level web has an empty ParentId. When the import target is not a
                        // Site, such a web gets a TargetName from GenerateUniqueSubsiteName, with
                        // rootweb passed in.
                        if (importObject.Type == SPDeploymentObjectType.Web 
                            && importObject.ParentId == Guid.Empty
                            && !Settings.RootObject.ItemType.Equals(FarmItemType.Site))
                        {
                            importObject.TargetName = importPreprocessor.GenerateUniqueSubsiteName(importObject, "rootweb");
                        }
                    }
                }
                // Template compatibility is checked against the opened site only when the target
                // item is a Site.
                if (Settings.RootObject.ItemType.Equals(FarmItemType.Site))
                {
                    importPreprocessor.CheckRootToRootWebTemplateCompatibility(site);
                }
                {
                    // This loop runs after renaming, so each object passed to
                    // RemoveExistingTargets already carries any TargetName set above.
                    SPImportObjectCollection importObjects = args.RootObjects;
                    foreach (SPImportObject importObject in importObjects)
                    {
                        importPreprocessor.RemoveExistingTargets(site, importObject);
                    }
                }
            }
        }

        void OnImported(object o, SPObjectImportedEventArgs e)
        {
        }

        void OnProgressUpdated(object o, SPDeploymentEventArgs e)
        {
        }

        private void Fire<Handler>(Handler handler, FireEvent<Handler> fireEvent)
        {
            // The delegate was read once when it was passed in, so the null check and the call use
            // the same delegate even if subscribers change in between. When there are no
            // subscribers nothing is called.
            Handler threadSafeEventHandler = handler;
            if (threadSafeEventHandler != null)
            {
                fireEvent(threadSafeEventHandler);
            }
        }

        public void CancelImport()
        {
        }

        /// <summary>
        ///  Dump to log import settings.
        /// </summary>
        public void TraceSPImportSettings(SPImportSettings settings)
        {
            StringBuilder traceMessage = new StringBuilder();

            traceMessage.AppendFormat("{0}\n", "Import settings details:");

            // TypeDescriptor lists the public properties of the settings object, and each one is
            // written as a single name and value line.
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(settings))
            {
                string name = prop.Name;
                object value = prop.GetValue(settings);
                traceMessage.AppendFormat("{0:20}: {1}\n", name, value);
            }

            Tracer.TraceInformation(traceMessage.ToString());
        }

        private void OnDeploymentStatus(object o, DeploymentEventArgs e)
        {
            // Subscribed to the Canceled, Completed, Progress and Started events. Updates with
            // status InProgress are skipped, so Started and any other status are traced but
            // progress ticks are not.
            if (!e.IsInProgress())
            {
                Tracer.TraceEvent(TraceEventType.Information, 0, "Import status: Object total: {0},  Objects processed: {1}, Status: {2}",
                    e.ObjectsTotal, e.ObjectsProcessed, e.Status.ToString());
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
        }
        #endregion
    }

    /// <summary>
    /// Import-only options on top of the shared DeploymentSettings. SettingsConverter copies the
    /// first five to and from SPImportSettings.
    /// </summary>
    public sealed class ImportSettings : DeploymentSettings
    {
        public bool IgnoreWebParts { get; set; }
        public bool RetainObjectIdentity { get; set; }
        public bool SuppressAfterEvents { get; set; }
        public UpdateVersions UpdateVersions { get; set; }
        public UserInfoDateTimeOption UserInfoDateTime { get; set; }
        public Guid WebID { get; set; }
        public string WebUrl { get; set; }
    }

    /// <summary>
    /// Maps this library's settings types to SharePoint's deployment settings and back. The shared
    /// base fields go through the two ConvertDeploymentSettings overloads, and enum values go
    /// through EnumConverter.
    /// </summary>
    internal static class SettingsConverter
    {
        /// <summary>
        /// Used for the FarmImport defaults, carrying SharePoint's default import options into an
        /// ImportSettings.
        /// </summary>
        public static ImportSettings Convert(SPImportSettings source)
        {
            var target = new ImportSettings();

            ConvertDeploymentSettings(source, target);

            target.IgnoreWebParts = source.IgnoreWebParts;
            target.RetainObjectIdentity = source.RetainObjectIdentity;
            target.SuppressAfterEvents = source.SuppressAfterEvents;
            target.UpdateVersions = EnumConverter.Convert<SPUpdateVersions, UpdateVersions>(source.UpdateVersions);
            target.UserInfoDateTime = EnumConverter.Convert<SPImportUserInfoDateTimeOption, UserInfoDateTimeOption>(source.UserInfoDateTime);

            return target;
        }

        public static SPImportSettings Convert(ImportSettings source, FarmBrowser farmBrowser)
        {
            var target = new SPImportSettings();

            ConvertDeploymentSettings(source, target);

            // SiteUrl and WebUrl are both filled by GetWebUrl from the root item's export item. A
            // null RootObject leaves both null.
            target.SiteUrl = GetWebUrl(source.RootObject, farmBrowser);
            target.WebUrl = GetWebUrl(source.RootObject, farmBrowser);
            target.IgnoreWebParts = source.IgnoreWebParts;
            target.RetainObjectIdentity = source.RetainObjectIdentity;
            target.SuppressAfterEvents = source.SuppressAfterEvents;
            target.UpdateVersions = EnumConverter.Convert<UpdateVersions, SPUpdateVersions>(source.UpdateVersions);
            target.UserInfoDateTime = EnumConverter.Convert<UserInfoDateTimeOption, SPImportUserInfoDateTimeOption>(source.UserInfoDateTime);
            
            return target;
        }

        /// <summary>
        /// Copies the base fields plus nine export options. Export objects are not read back into
        /// ExportItems.
        /// </summary>
        public static ExportSettings Convert(SPExportSettings source)
        {
            var target = new ExportSettings();

            ConvertDeploymentSettings(source, target);

            target.AutoGenerateDataFileName = source.AutoGenerateDataFileName;
            target.ExcludeDependencies = source.ExcludeDependencies;
            target.ExportMethod = EnumConverter.Convert<SPExportMethodType, ExportMethodType>(source.ExportMethod);
            target.ExportPublicSchema = source.ExportPublicSchema;
            target.FileMaxSize = source.FileMaxSize;
            target.IncludeVersions = EnumConverter.Convert<SPIncludeVersions, IncludeVersions>(source.IncludeVersions);
            target.LogExportObjectsTable = source.LogExportObjectsTable;
            target.OverwriteExistingDataFile = source.OverwriteExistingDataFile;
            target.TestRun = source.TestRun;

            return target;
        }

        public static SPExportSettings Convert(ExportSettings source)
        {
            var target = new SPExportSettings();

            ConvertDeploymentSettings(source, target);

            target.AutoGenerateDataFileName = source.AutoGenerateDataFileName;
            target.ExcludeDependencies = source.ExcludeDependencies;
            target.ExportMethod = EnumConverter.Convert<ExportMethodType, SPExportMethodType>(source.ExportMethod);
            target.ExportPublicSchema = source.ExportPublicSchema;
            target.FileMaxSize = source.FileMaxSize;
            target.IncludeVersions = EnumConverter.Convert<IncludeVersions, SPIncludeVersions>(source.IncludeVersions);
            target.LogExportObjectsTable = source.LogExportObjectsTable;
            target.OverwriteExistingDataFile = source.OverwriteExistingDataFile;
            target.TestRun = source.TestRun;

            // With null ExportItems no export objects are added, and this method leaves SiteUrl
            // unset.
            if (source.ExportItems != null)
            {
                foreach (ExportItem exportItem in source.ExportItems)
                {
                    // SiteUrl takes the first non-empty item SiteUrl. For items whose SiteUrl is
                    // empty, then A, then B, the target gets A, and B is ignored for this field.
                    if (string.IsNullOrEmpty(target.SiteUrl)) { target.SiteUrl = exportItem.SiteUrl; }
                    target.ExportObjects.Add(GetSPExportObject(exportItem));
                }
            }

            return target;
        }

        private static SPExportObject GetSPExportObject(ExportItem exportItem)
        {
            // Copies one ExportItem field by field, and ObjectUrl becomes the export object's Url.
            SPExportObject spExportObject = new SPExportObject();

            spExportObject.Id = exportItem.DeploymentObjectID;
            spExportObject.ParentId = exportItem.DeploymentObjectParentID;
            spExportObject.Type = EnumConverter.Convert<DeploymentObjectType, SPDeploymentObjectType>(exportItem.DeploymentObjectType);
            spExportObject.ExcludeChildren = exportItem.ExcludeChildren;
            spExportObject.IncludeDescendants = EnumConverter.Convert<IncludeDescendants, SPIncludeDescendants>(exportItem.IncludeDescendants);
            spExportObject.Url = exportItem.ObjectUrl;

            return spExportObject;
        }

        private static void ConvertDeploymentSettings(DeploymentSettings source, SPDeploymentSettings target)
        {
            // Both overloads copy the same eight base fields in opposite directions. A field added
            // to only one of them is lost on a round trip.
            target.BaseFileName = source.BaseFileName;
            target.CommandLineVerbose = source.CommandLineVerbose;
            target.FileCompression = source.FileCompression;
            target.FileLocation = source.FileLocation;
            target.HaltOnNonfatalError = source.HaltOnNonfatalError;
            target.HaltOnWarning = source.HaltOnWarning;
            target.IncludeSecurity = EnumConverter.Convert<IncludeSecurity, SPIncludeSecurity>(source.IncludeSecurity);
            target.LogFilePath = source.LogFilePath;
        }

        private static void ConvertDeploymentSettings(SPDeploymentSettings source, DeploymentSettings target)
        {
            target.BaseFileName = source.BaseFileName;
            target.CommandLineVerbose = source.CommandLineVerbose;
            target.FileCompression = source.FileCompression;
            target.FileLocation = source.FileLocation;
            target.HaltOnNonfatalError = source.HaltOnNonfatalError;
            target.HaltOnWarning = source.HaltOnWarning;
            target.IncludeSecurity = EnumConverter.Convert<SPIncludeSecurity, IncludeSecurity>(source.IncludeSecurity);
            target.LogFilePath = source.LogFilePath;
        }

        private static string GetSiteUrl(FarmItem item, FarmBrowser farmBrowser)
        {
            // Asks the FarmBrowser for the item's export item and returns its SiteUrl; a null item
            // yields null instead of a URL.
            if (item != null)
            {
                ExportItem exportItem = farmBrowser.GetExportItem(item);

                return exportItem.SiteUrl;
            }
            else
            {
                return null;
            }
        }

        private static string GetWebUrl(FarmItem item, FarmBrowser farmBrowser)
        {
            // Same lookup as GetSiteUrl but returns the export item's WebUrl; a null item yields
            // null.
            if (item != null)
            {
                ExportItem exportItem = farmBrowser.GetExportItem(item);

                return exportItem.WebUrl;
            }
            else
            {
                return null;
            }
        }
    }

    
    /// <summary>
    /// Arguments for the method call of FarmImport.ErrorEventHandler
    /// </summary>
    public sealed class DeploymentErrorEventArgs : EventArgs
    {
        /// <summary>
        /// FarmImport passes String.Empty as the recommendation for the fatal errors it raises
        /// itself.
        /// </summary>
        public DeploymentErrorEventArgs(DeploymentErrorType errorType, string errorMessage, string recommendation)
        {
            ErrorMessage = errorMessage;
            ErrorType = errorType;
            Recommendation = recommendation;
        }
        
        public string ErrorMessage
        {
            get;
            private set;
        }
        
        public DeploymentErrorType ErrorType
        {
            get;
            private set;
        }
        
        public string Recommendation
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// A snapshot of deployment progress. Its values are set once in the constructor and are
    /// read-only afterwards.
    /// </summary>
    public sealed class DeploymentEventArgs : EventArgs
    {
        public DeploymentEventArgs(DeploymentStatus status, int objectsProcessed, int objectsTotal, string tempDirectoryPath)
        {
            ObjectsProcessed = objectsProcessed;
            ObjectsTotal = objectsTotal;
            Status = status;
            TempDirectoryPath = tempDirectoryPath;
        }
        public int ObjectsProcessed { get; private set; }
        public int ObjectsTotal { get; private set; }
        public DeploymentStatus Status { get; private set; }
        public string TempDirectoryPath { get; private set; }
        
        public bool IsStarted()
        {
            return Status == DeploymentStatus.Started;
        }

        /// <summary>
        /// OnDeploymentStatus uses this to skip progress updates when tracing.
        /// </summary>
        public bool IsInProgress()
        {
            return Status == DeploymentStatus.InProgress;
        }
    }

    /// <summary>
    /// Describes one object to export. The string fields start as String.Empty rather than null, so
    /// an unset URL reads as empty.
    /// </summary>
    public class ExportItem
    {
        public Guid DeploymentObjectID { get; set; }
        public Guid DeploymentObjectParentID { get; set; }
        public DeploymentObjectType DeploymentObjectType { get; set; }
        public bool ExcludeChildren { get; set; }
        public IncludeDescendants IncludeDescendants { get; set; }
        public FarmItem FarmItem { get; set; }
        public String SiteUrl = String.Empty;
        public String WebUrl = String.Empty;
        public String ObjectTypeName = String.Empty;
        public String ObjectUrl = String.Empty;

        public ExportItem()
        {
        }
    }
}
