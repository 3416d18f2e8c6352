/*
 * Wraps a FarmExport built over the given FarmBrowser behind the SiteCollectionExporter interface,
 * converting settings and export objects between client types and deployment types on each call.
 * The constructor subscribes to the FarmExport events. Their handlers, running on whatever thread
 * raises them, record the latest status, append errors and set a completion flag. Callers start or
 * cancel the export and then poll IsRunning, IsFinished, GetLastStatus and the error getters,
 * which read that shared state. GetLastStatus blocks until a new status is pulsed or five seconds
 * pass, and Dispose releases the FarmExport.
 */
using Zenbevel.Sharepoint.Deployment;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zenbevel.Sharepoint.Client
{
    class LocalSiteCollectionExporter
       : SiteCollectionExporter, IDisposable
    {
        Zenbevel.Sharepoint.FarmBrowser FarmBrowser;
        FarmExport FarmExport;
        /// <summary>
        /// Most recent status from any of the four status events; each event replaces the value
        /// rather than queuing it, and it is null until the first event arrives.
        /// </summary>
        DeploymentEventArgs DeploymentStatus;
        /// <summary>
        /// Every error raised so far, in arrival order; the list itself is the lock object for all
        /// reads and writes.
        /// </summary>
        List<DeploymentErrorEventArgs> DeploymentErrors = new List<DeploymentErrorEventArgs>();
        /// <summary>
        /// Set only by the export-completed callback and independent of DeploymentStatus, so
        /// IsFinished and IsRunning are driven by different events.
        /// </summary>
        bool ExportCompleted;
        /// <summary>
        /// Lock and monitor object that pairs OnDeploymentStatus's PulseAll with GetLastStatus's
        /// Wait.
        /// </summary>
        object StatusUpdateTracker = new object();
        /// <summary>
        /// Created at SourceLevels.Off, so trace output appears only when configuration raises the
        /// source level.
        /// </summary>
        static TraceSource Tracer = new TraceSource("Zenbevel.Sharepoint.Client.LocalSiteCollectionExporter", SourceLevels.Off);

        public LocalSiteCollectionExporter(Zenbevel.Sharepoint.FarmBrowser farmBrowser)
        {
            FarmBrowser = farmBrowser;

            FarmExport = new FarmExport(farmBrowser);

            // Canceled, completed, progress and started events all route to one handler, so
            // DeploymentStatus holds whichever of them fired last.
            FarmExport.CanceledEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmExport.CompletedEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmExport.ProgressEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmExport.StartedEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmExport.ErrorEventHandler += new EventHandler<DeploymentErrorEventArgs>(OnDeploymentError);
            FarmExport.ExportCompletedHandler += new ExportCompleted(OnExportCompleted);
        }

        public ExportSettings GetSettings()
        {
            return DeploymentSettingsConverter.Convert(FarmExport.GetSettings());
        }

        public void SetSettings(ExportSettings settings)
        {
            FarmExport.SetSettings(DeploymentSettingsConverter.Convert(settings, FarmBrowser));
        }
        
        /// <summary>
        /// Converts each ExportObject to an ExportItem through the browser, lets FarmExport decide
        /// which are supported, and converts that result back to ExportObjects.
        /// </summary>
        public List<ExportObject> GetSuportedObjects(List<ExportObject> exportObjects)
        {
            List<ExportItem> exportItems = new List<ExportItem>();
            foreach (ExportObject exportObject in exportObjects)
            {
                exportItems.Add(FarmObjectConverter.GetExportItem(exportObject, FarmBrowser));
            }
            List<ExportItem> supportedItems = FarmExport.GetSupportedExportItems(exportItems);

            return FarmObjectConverter.GetExportObjects(supportedItems);
        }

        /// <summary>
        /// Same round trip for a single object: the parent chain that FarmExport returns is
        /// converted back to ExportObjects.
        /// </summary>
        public List<ExportObject> GetParentObjectsHierarchy(ExportObject exportObject)
        {
            ExportItem exportItem = FarmObjectConverter.GetExportItem(exportObject, FarmBrowser);
            List<ExportItem> parents = FarmExport.GetParentObjectsHierarchy(exportItem);

            return FarmObjectConverter.GetExportObjects(parents);
        }

        /// <summary>
        /// The assignment and PulseAll happen under StatusUpdateTracker, so a GetLastStatus waiting
        /// on it wakes and reads the new value.
        /// </summary>
        void OnDeploymentStatus(object o, DeploymentEventArgs e)
        {
            lock (StatusUpdateTracker)
            {
                DeploymentStatus = e;
                Monitor.PulseAll(StatusUpdateTracker);
            }
        }

        void OnDeploymentError(object o, DeploymentErrorEventArgs e)
        {
            lock (DeploymentErrors)
                DeploymentErrors.Add(e);
        }

        void OnExportCompleted()
        {
            ExportCompleted = true;
        }

        public void Start()
        {
            FarmExport.StartExport();
        }

        public void Cancel()
        {
            FarmExport.CancelExport();
            Tracer.TraceEvent(TraceEventType.Information, 0, "Export canceling by client.");
        }

        public bool IsFinished()
        {
            return ExportCompleted;
        }

        public bool IsRunning()
        {
            // Reads the field once, so the null check and the comparisons see the same snapshot
            // even if a handler replaces it meanwhile; canceled, completed or any other status
            // counts as not running.
            DeploymentEventArgs status = DeploymentStatus;
            return (status != null &&
                (status.Status == Deployment.DeploymentStatus.Started ||
                    status.Status == Deployment.DeploymentStatus.InProgress ||
                    status.Status == Deployment.DeploymentStatus.Compressing ||
                    status.Status == Deployment.DeploymentStatus.Uncompressing));
        }

        public DeploymentStatus GetLastStatus()
        {
            DeploymentEventArgs status = null;
            lock (StatusUpdateTracker)
            {
                // Wait releases the lock and returns on a pulse or after 5000 ms, whichever comes
                // first; either way the current value is read, which is null if no event has
                // arrived. Example: a poll at 0 s with a progress event at 2 s returns at 2 s with
                // that progress.
                Monitor.Wait(StatusUpdateTracker, 5 * 1000);
                status = DeploymentStatus;
            }
            return ArgsConverter.Convert(status);
        }

        public DeploymentError GetLastError()
        {
            DeploymentErrorEventArgs error;
            lock (DeploymentErrors)
                error = DeploymentErrors.Count > 0 ? DeploymentErrors[DeploymentErrors.Count - 1] : null;
            return ArgsConverter.Convert(error);
        }

        public List<DeploymentError> GetAllExportErrors()
        {
            List<DeploymentError> errors = new List<DeploymentError>();
            // Copying under the lock gives the caller a separate list that errors added later do
            // not change.
            lock (DeploymentErrors)
                foreach (DeploymentErrorEventArgs error in DeploymentErrors)
                {
                    errors.Add(ArgsConverter.Convert(error));
                }
            return errors;
        }

        /// <summary>
        /// Resolves the object's URI to a FarmItem in the browser, then takes its ExportItem from
        /// the browser rather than from FarmExport.
        /// </summary>
        public ExportObject GetExportObject(FarmObject farmObject)
        {
            FarmItemUri uri = FarmObjectConverter.GetFarmItemUri(farmObject.ObjectUri);
            FarmItem farmItem = FarmBrowser.GetItem(uri);
            return FarmObjectConverter.GetExportObject(FarmBrowser.GetExportItem(farmItem));
        }

        #region IDisposable Membres

        /// <summary>
        /// Disposes the FarmExport; the event subscriptions made in the constructor are not removed
        /// here.
        /// </summary>
        public void Dispose()
        {
            FarmExport.Dispose();
        }

        #endregion
    }
}
