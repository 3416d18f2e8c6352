/*
 * Wraps a FarmImport built over the given FarmBrowser behind SiteCollectionImporter, converting
 * settings in both directions. Event handlers subscribed in the constructor store the latest
 * status, append errors and set a completion flag, and the polling methods read that shared state.
 * GetLastStatus waits at most three seconds for a new status before returning the current one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Zenbevel.Sharepoint.Deployment;

namespace Zenbevel.Sharepoint.Client
{
    class LocalSiteCollectionImporter
        : SiteCollectionImporter, IDisposable
    {
        FarmImport FarmImport;
        Zenbevel.Sharepoint.FarmBrowser FarmBrowser;
        /// <summary>
        /// Latest of the started, progress, completed or canceled statuses; null before the first
        /// event.
        /// </summary>
        DeploymentEventArgs DeploymentStatus;
        /// <summary>
        /// Errors in arrival order, guarded by locking on the list itself.
        /// </summary>
        List<DeploymentErrorEventArgs> DeploymentErrors = new List<DeploymentErrorEventArgs>();
        /// <summary>
        /// Set only by OnImportCompleted, independently of the status events.
        /// </summary>
        bool ImportCompleted;
        object StatusUpdateTracker = new object();
        /// <summary>
        /// Created at SourceLevels.Off, so nothing is traced unless configuration raises its level.
        /// </summary>
        static TraceSource Tracer = new TraceSource("Zenbevel.Sharepoint.Client.SiteCollectionImporter", SourceLevels.Off);

        public LocalSiteCollectionImporter(Zenbevel.Sharepoint.FarmBrowser farmBrowser)
        {
            FarmBrowser = farmBrowser;

            FarmImport = new FarmImport(farmBrowser);

            // All four status events share one handler, so the newest event of any kind replaces
            // the stored status.
            FarmImport.CanceledEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmImport.CompletedEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmImport.ProgressEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmImport.StartedEventHandler += new EventHandler<DeploymentEventArgs>(OnDeploymentStatus);
            FarmImport.ErrorEventHandler += new EventHandler<DeploymentErrorEventArgs>(OnDeploymentError);
            FarmImport.ImportCompletedHandler += new ImportCompleted(OnImportCompleted);
        }

        public ImportSettings GetSettings()
        {
            return DeploymentSettingsConverter.Convert(FarmImport.GetSettings());
        }

        public void SetSettings(ImportSettings settings)
        {
            FarmImport.SetSettings(DeploymentSettingsConverter.Convert(settings, FarmBrowser));
        }

        void OnDeploymentStatus(object o, DeploymentEventArgs e)
        {
            // Setting the value and pulsing under the lock that GetLastStatus waits on wakes any
            // waiting poller with the new value.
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

        void OnImportCompleted()
        {
            ImportCompleted = true;
        }

        public void Start()
        {
            FarmImport.StartImport();
        }

        public void Cancel()
        {
            FarmImport.CancelImport();
            Tracer.TraceEvent(TraceEventType.Information, 0, "Import canceling by client.");
        }

        public bool IsFinished()
        {
            return ImportCompleted;
        }

        public bool IsRunning()
        {
            // A single read gives one consistent snapshot; only started, in-progress, compressing
            // and uncompressing count as running.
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
                // Returns on the next pulse or after 3000 ms; a poll with no new event returns the
                // previous status, or null before any event.
                Monitor.Wait(StatusUpdateTracker, 3 * 1000);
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

        public List<DeploymentError> GetAllImportErrors()
        {
            List<DeploymentError> errors = new List<DeploymentError>();
            // The copy is built under the lock, so the returned list is unaffected by errors added
            // afterwards.
            lock (DeploymentErrors)
                foreach (DeploymentErrorEventArgs error in DeploymentErrors)
                {
                    errors.Add(ArgsConverter.Convert(error));
                }
            return errors;
        }

        #region IDisposable Membres

        public void Dispose()
        {
            // Disposes the FarmImport; the handlers attached in the constructor stay subscribed to
            // it.
            FarmImport.Dispose();
        }

        #endregion
    }
}
