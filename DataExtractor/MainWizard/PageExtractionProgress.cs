/*
 * Runs the wizard's extraction step in one of three modes, chosen by the model's ExtractionWay.
 * AsIs copies each item's stream into files under the target folder. InSharePointFormat exports
 * the selected farm objects to the folder, and every other mode exports them and then imports them
 * into a live site. The work runs on thread-pool threads, and all progress and log output goes
 * back through the dispatcher captured on the UI thread. TheFailedFlag and SkippedAttachments are
 * shared between the workers and OnExtractFinished, which always posts the final outcome;
 * SetController must run before PageActivated.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DataExtractor.MainWizard;
using Microsoft.Win32;
using System.IO;
using System.Windows.Documents;
using Zenbevel.Sharepoint.Client;
using System.Windows.Media;
using System.Threading;
using DataExtractor.Models; // for NetAddConnection
using System.Diagnostics;
using System.Windows.Threading;
using System.Linq;
using System.IO.Compression;
using DataExtractor.Properties;

namespace DataExtractor.MainWizard
{
    /// <summary>
    /// Extraction progress page.
    /// </summary>
    public partial class PageExtractionProgress : UserControl, MainWizardPage
    {
        #region Member variables

        /// <summary>
        /// Set by SetController and used by every later callback, so SetController has to come
        /// first.
        /// </summary>
        private MainWizardController TheController;
        private MainWizardModel TheModel;
        /// <summary>
        /// Rebuilt on each activation and filled from dispatcher callbacks during a run; UpdateLogs
        /// renders its whole content each time.
        /// </summary>
        private MainWizardExtractionProgressFormatter TheFormatter;

        // Indicates whether the extraction has failed (so that we can reset the progress bar).
        private volatile bool TheFailedFlag = false;

        #endregion

        #region Construction

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PageExtractionProgress()
        {
            InitializeComponent();
        }

        #endregion

        #region Common 'wizard interface' methods

        /// <summary>
        /// Set up.
        /// </summary>
        /// <param name="controller">Controller instance.</param>
        /// <param name="model">Model instance.</param>
        public void SetController(MainWizardController controller, MainWizardModel model)
        {
            // PageActivated, PageDeactivated and RunExtract all dereference these, so they must be
            // set before the page is shown.
            this.TheController = controller;
            this.TheModel = model;
        }

        /// <summary>
        /// Return the name of the corresponding navigation cell.
        /// </summary>
        /// <returns>The name of the corresponding navigation cell.</returns>
        public string NavItemName()
        {
            return "NavExtractionProgress";
        }

        /// <summary>
        /// Return the name of the help topic for this page.
        /// </summary>
        /// <returns>The name of the help topic.</returns>
        public string HelpTopicName()
        {
            return "24537";
        }

        /// <summary>
        /// Activation time callback.
        /// </summary>
        /// <param name="goForward">Indicates that we are going forward.</param>
        public void PageActivated(bool goForward)
        {
            // A failure from an earlier run must be cleared, or the export loop would stop before
            // reading anything. Skipped items of an earlier run are cleared for every mode.
            TheFailedFlag = false;
            SkippedAttachments.Clear();

            // Set up the 'Next' button to act as an 'Extract' button.
            TheController.SetNextText(DataExtractor.Properties.Resources.CommonExtractText);

			// Reset colour and value, because OnExtractFinished may have left the bar full and red
			// or brown after an earlier run.
			TheOverallProgressBar.Value = 0;
            TheOverallProgressBar.Foreground = Brushes.Green;
            TheStatisticsLabel.Visibility = Visibility.Hidden;

	        // A new formatter drops the log of any earlier run, so the next run starts with an
	        // empty log.
	        TheFormatter = new MainWizardExtractionProgressFormatter();

            // Shows the model's summary until the run's first UpdateLogs replaces it with the
            // progress log.
            TheProgressDescriptionTextBox.Document = new MainWizardSummaryFormatter(TheModel).FormatSummary();
        }

        /// <summary>
        /// Deactivation time callback.
        /// </summary>
        public void PageDeactivated()
        {
            // Restore the controller's button layout.
            TheController.SetNextText(null);
            // OnExtractFinished changes the Cancel text to Close, so it is reset here as well as
            // the Next text.
            TheController.SetCancelText(null);
        }

        /// <summary>
        /// Deactivation check callback.
        /// </summary>
        /// <returns><c>true</c> if the page can be deactivated,
        /// <c>false</c> otherwise.</returns>
        public bool PageCanBeDeactivated()
        {
            // Queues the work on a pool thread and returns at once; the wizard buttons stay
            // disabled until OnExtractFinished re-enables Back.
            RunExtract();

            // We did nothing at the moment, so we don't want our
            // caller to deactivate us automatically.
            return false;
        }

        #endregion

        #region Logic

		private static string FixPathSeparators(string path)
		{
			// Turns the alternate separator into the primary one, so a server-relative URL such as
			// /sites/a/b.txt becomes \sites\a\b.txt on Windows.
			return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
		}

		private static string RemovePathRoot(string path)
		{
			// After FixPathSeparators a URL starts with "\", which GetPathRoot returns as the
			// root. Removing it keeps the path relative, because Path.Combine returns a rooted
			// second argument unchanged and would drop the target folder.
			var root = Path.GetPathRoot(path);
			if (!String.IsNullOrEmpty(root) && path.IndexOf(root) == 0)
			{
				return path.Substring(root.Length);
			}
			return path;
		}

		private static void EnsurePathInsideFolder(string baseFolder, string filePath)
		{
			// With no base folder, the current directory is the base and filePath is resolved
			// relative to it; otherwise filePath already includes the base and is only normalised.
			var basePath = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
			var fullPath = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? Path.Combine(basePath, filePath) : filePath);
			// The trailing separator stops a sibling folder from passing the check: with base
			// C:\Out, C:\Output\x.txt does not start with C:\Out\ and is rejected.
			var prefix = basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) ? basePath : basePath + Path.DirectorySeparatorChar;
			// GetFullPath has already collapsed any ".." segments, so a path such as ..\x.txt
			// resolves outside the base and fails the prefix test. The comparison ignores case.
			if (!fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
			{
				throw new IOException("The item path leads outside the target folder: " + filePath);
			}
		}

		/// <summary>
		/// Copies the attachment stream to TargetFolder + Info.Path, reporting each chunk's byte
		/// count through bytesCopied. It runs on pool threads, up to two at a time from
		/// ExportStreams.
		/// </summary>
		private void ExportStream(Attachment attachment, Action<long> bytesCopied)
        {
		    var filePath = Path.Combine(TheModel.TargetFolder, attachment.Info.Path);
		    // Checked before any directory or file is created, so a path that leaves the target
		    // folder creates nothing and throws instead.
		    EnsurePathInsideFolder(TheModel.TargetFolder, filePath);
		    var dirPath = Path.GetDirectoryName(filePath);
		    // Creates missing parent folders, because File.Create fails when the directory does
		    // not exist.
		    if (!Directory.Exists(dirPath))
		    {
		        Directory.CreateDirectory(dirPath);
		    }
            // File.Create overwrites an existing file of the same name.
            using (var file = File.Create(filePath))
            {
                while (true)
                {
                    var buffer = new byte[256 * 1024];
                    // Reads up to 256 KB per pass and stops when Read returns 0, the stream's end.
                    var read = attachment.Stream.Read(buffer, 0, 256 * 1024);
                    if (read == 0)
                    {
                        break;
                    }
                    file.Write(buffer, 0, read);
                    // bytesCopied is called once per chunk, so a 600 KB file reports 262144,
                    // 262144 and 90112 bytes.
                    if (bytesCopied != null)
                        bytesCopied(read);
                }
            }
        }

        private static AttachmentInfo GetAttachmentInfo(SearchResult searchResult)
        {
            // Turns the item's server-relative URL into a rootless local path relative to the
            // target folder.
            var path = RemovePathRoot(FixPathSeparators(searchResult.Item.ServerRelativeUrl));
            if (searchResult.Item.FarmObjectType == FarmObject.ObjectType.DocumentLibraryItemVersion)
            {
                // For a version item the last directory name is appended as a file name, so
                // a\b.docx\v2 becomes a\b.docx\v2\b.docx. Each version then gets its own folder
                // holding a file named after its parent segment.
                string folderName = Path.GetDirectoryName(path);
                string fileName = Path.GetFileName(folderName);
                path = Path.Combine(path, fileName);
            }
            // Length is copied as reported; ExportStreams treats -1 as an item to skip.
            return new AttachmentInfo { Item = searchResult.Item, Path = path, Length = searchResult.Length };
        }

        private Attachment GetAttachment(StreamSearchResult searchResult, string basePath)
        {
            // Wraps the metadata with the result's open stream; the stream stays owned by the
            // search result, which the copy callback disposes.
            return new Attachment { Info = GetAttachmentInfo(searchResult), Stream = searchResult.Stream };
        }

        private void LogFoundAttachments(IEnumerable<AttachmentInfo> attachments, Dispatcher dispatcher)
        {
            // The list is enumerated later on the UI thread, so callers pass a list they no longer
            // change.
            dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        foreach (var attachment in attachments)
                        {
                            TheFormatter.AddFoundAttachment(attachment.Path);
                        }
                        UpdateLogs();
                    }));
        }

        private void ExportStreams(
                FarmObject root, 
                string path, 
                Action<long> bytesCopied,
                Action<AttachmentInfo> itemStarted, 
                Action<AttachmentInfo> itemExported, 
                Action<AttachmentInfo> skippedItem, 
                Action<Exception> exceptionOccurred)
        {
            // The search task stays open until the wait at the end confirms that every queued copy
            // has finished with its stream.
            using (StreamSearchTask searchTask = TheModel.GetFarmWithDB().SearchStreams(root, new List<string>()))
            {
                const int threadCount = 2;
                // Two permits cap the number of concurrent copies at two; the reader blocks on
                // WaitOne until a slot is free.
                var semaphore = new Semaphore(threadCount, threadCount);
                using (StreamSearchChannel reader = searchTask.CreateChannel())
                {
                    // Once a copy fails and sets TheFailedFlag, no further results are read;
                    // copies already queued still run to completion.
                    while (!TheFailedFlag)
                    {
                        WaitCallback callback = null;
                        StreamSearchResult searchResult = reader.ReadNext();
                        // A result with a null Item marks the end of the channel.
                        if (searchResult.Item == null)
                        {
                            break;
                        }
                        // Items with length -1 are reported as skipped and never take a semaphore
                        // slot or a pool thread.
                        if (searchResult.Length == -1)
                        {
                            skippedItem(GetAttachment(searchResult, path).Info);
                            continue;
                        }
                        semaphore.WaitOne();
                        if (callback == null)
                        {
                            // searchResult is declared inside the loop, so each queued callback
                            // captures and disposes only its own result.
                            callback = state =>
                                           {
                                               try
                                               {
                                                   using (searchResult)
                                                   {
                                                       var attachment = GetAttachment(searchResult, path);
                                                       if (itemStarted != null)
                                                       {
                                                           itemStarted(attachment.Info);
                                                       }
                                                       ExportStream(attachment, bytesCopied);
                                                       if (itemExported != null)
                                                       {
                                                           itemExported(attachment.Info);
                                                       }
                                                   }
                                               }
                                               catch (Exception ex)
                                               {
                                                   // A failure is reported only while no failure has
                                                   // been flagged yet, and the flag then stops the
                                                   // reader loop and the caller's item loop.
                                                   if (!TheFailedFlag)
                                                   {
                                                       exceptionOccurred(ex);
                                                   }
                                                   TheFailedFlag = true;
                                               }
                                               // Released after the try/catch, so a failed copy
                                               // still frees its slot and the final wait cannot
                                               // hang on it.
                                               semaphore.Release();
                                           };
                        }
                        ThreadPool.QueueUserWorkItem(callback);
                    }
                }
                // Taking back both permits blocks until every queued copy has released its slot,
                // so the method returns only after all files are written.
                for (int i = 0; i != threadCount; ++i)
                {
                    semaphore.WaitOne();
                }
            }
        }

        /// <summary>
        /// Items with unknown length found during an AsIs run. They are filled only by the worker
        /// running ExportStreams and read by OnExtractFinished after that worker ends.
        /// </summary>
        private List<AttachmentInfo> SkippedAttachments = new List<AttachmentInfo>();

        /// <summary>
        /// Walks the whole search under root to collect paths and lengths before anything is
        /// copied; RunExtractInternal needs them to size the progress bar.
        /// </summary>
        private List<AttachmentInfo> FindAttachments(FarmObject root, Dispatcher dispatcher, string path)
        {
            var result = new List<AttachmentInfo>();
            using (SearchTask searchTask = TheModel.GetFarmWithDB().Search(root, new List<string>()))
            {
                while (true)
                {
                    // Reads up to 64 results, waiting at most 200 ms; the first empty batch ends
                    // the scan.
                    var searchResults = searchTask.ReadResults(64, TimeSpan.FromMilliseconds(200));
                    if (searchResults.Count == 0) break;
                    // Each batch gets a fresh list because LogFoundAttachments enumerates it later
                    // on the UI thread, and reusing one list would change it under that
                    // enumeration.
                    var chunk = new List<AttachmentInfo>();
                    foreach (SearchResult searchResult in searchResults)
                    {                        
                        var attachmentInfo = GetAttachmentInfo(searchResult);
                        chunk.Add(attachmentInfo);
                        result.Add(attachmentInfo);
                    }
                    LogFoundAttachments(chunk, dispatcher);
                }
            }
            return result;
        }


        /// <summary>
        /// Run the extraction operation.
        /// </summary>
        private void RunExtract()
        {
            var items = TheModel.ObjectsToExtract;
            // Both buttons stay disabled for the whole run; only Back is re-enabled by
            // OnExtractFinished.
            TheController.CanGoBack = false;
            TheController.CanGoNext = false;
            if (TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.AsIs)
            {
                RunExtractInternal(items);
            }
            else if (TheModel.ExtractionWay == MainWizardModel.DataExtractionWay.InSharePointFormat)
            {
                // items.Count is passed but not used by the export and restore paths.
                RunExportInternal(items, items.Count);
            }
            else
            {
                // Any way other than AsIs and InSharePointFormat runs the export-then-import path.
                RunRestoreInternal(items, items.Count);
            }
        }

        private void AnalyseAndLogError(Dispatcher dispatcher, DeploymentError lastError, List<DeploymentError> allErrors)
        {
            if (allErrors != null)
            {                
                foreach (var error in allErrors)
                {
                    // Copied into a local so each posted lambda logs its own error.
                    var errorLocal = error;
                    dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                        {
                            TheFormatter.AddWarning(errorLocal.ErrorMessage);
                        }));
                }
            }
            
            // Every reported error is logged as a warning. Only a last error of type
            // Error or FatalError aborts the operation by throwing.
            if ((lastError != null) && (lastError.ErrorType == DeploymentErrorType.Error || lastError.ErrorType == DeploymentErrorType.FatalError))
            {
                ErrorChecker.ThrowError(lastError);
            }
        }

        /// <summary>
        /// Logs each object, starts the exporter and polls it until it finishes, mapping its
        /// progress onto 0..percentPart of the bar. It returns the final ObjectsTotal so that an
        /// import can be scaled against it.
        /// </summary>
        private int ExportFarmObjectsToFolder(
                Dispatcher dispatcher,
                IEnumerable<ObjectToExtract> enumerator,
                int percentPart,
                TrueExportTarget trueExportTarget)
        {
            foreach (var objectToExtract in enumerator)
            {
                dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                {
                    TheFormatter.AddExtractingItem(DataExtractor.Models.Tools.FormatFarmObjectName(objectToExtract.TheFarmObject));                    
                    UpdateLogs();
                }));
            }

            int totalExportedItems = 0;            
            using (var exec = Extract(enumerator, trueExportTarget))
            {                
                while (!exec.IsFinished())
                {
                    // status is declared in the loop body, so each posted update keeps the status
                    // read in that pass.
                    var status = exec.GetLastStatus();
                    if (status != null)
                    {
                        dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                          {
                              // A total of zero or less is treated as 1 and processed is capped at
                              // the total, so the bar stays within 0..percentPart. For example, 30
                              // of 120 objects with percentPart 50 gives 12.5.
                              double objectsTotalLocal = (status.ObjectsTotal <= 0) ? 1 : status.ObjectsTotal;
                              double objectsProcessedLocal = (status.ObjectsProcessed > objectsTotalLocal) ? objectsTotalLocal : status.ObjectsProcessed;
                              TheOverallProgressBar.Value = percentPart * (objectsProcessedLocal / objectsTotalLocal);                              
                          }));
                    }
                }
                // Runs before the final status is read, so an Error or FatalError throws here and
                // the caller reports it.
                AnalyseAndLogError(dispatcher, exec.GetLastError(), exec.GetAllErrors());
                var finalStatus = exec.GetLastStatus();
                if (finalStatus != null)
                {
                    dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        // Forces the bar to the end of this stage, since the last polled status
                        // may have been posted before the exporter reached its total.
                        TheOverallProgressBar.Value = percentPart;
                        TheFormatter.AddDone();
                        UpdateLogs();
                    }));
                    totalExportedItems = finalStatus.ObjectsTotal;
                }
                else
                {
                    // A run that finished without any status is treated as a failure.
                    ErrorChecker.ThrowError(null);                   
                }
            }
            return totalExportedItems;
        }

        /// <summary>
        /// Imports the exported package into TargetFarmObject, mapping its progress onto
        /// percentStart..percentStart+percentPart of the bar.
        /// </summary>
        private void ImportFarmObjectToLiveSite(
            Dispatcher dispatcher,            
            int totalExportedItems,
            int percentStart,
            int percentPart)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
            {
                TheFormatter.AddImportingToSite(DataExtractor.Models.Tools.FormatFarmObjectName(TheModel.TargetFarmObject));
                UpdateLogs();
            }));

            using (var exec = Import())
            {               
                while (!exec.IsFinished())
                {
                    var status = exec.GetLastStatus();
                    if (status != null)
                    {
                        dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                            {
                                // Progress is measured against the export's object count rather
                                // than the importer's own total. With start 50, part 50, and 40 of
                                // 80 processed, the bar shows 75.
                                double objectsTotalLocal = (totalExportedItems <= 0) ? 1 : totalExportedItems;
                                double objectsProcessedLocal = (status.ObjectsProcessed > objectsTotalLocal) ? objectsTotalLocal : status.ObjectsProcessed;
                                TheOverallProgressBar.Value = percentStart + percentPart * (objectsProcessedLocal / objectsTotalLocal);                                
                            }));
                    }                    
                }
                AnalyseAndLogError(dispatcher, exec.GetLastError(), exec.GetAllErrors());
                var finalStatus = exec.GetLastStatus();
                if (finalStatus != null)
                {
                    dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        TheOverallProgressBar.Value = percentStart + percentPart;
                        TheFormatter.AddDone();
                        UpdateLogs();
                    }));
                }
                else
                {
                    // Same rule as the export: no final status means failure.
                    ErrorChecker.ThrowError(null);                   
                }
            }
        }

        private void RunRestoreInternal(IEnumerable<ObjectToExtract> enumerator, int extractCount)
        {
            // Captured on the calling UI thread before queuing, because
            // Dispatcher.CurrentDispatcher on a pool thread would return a different dispatcher.
            var dispatcher = Dispatcher.CurrentDispatcher;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {                    
                    // The export fills the first half of the bar and the import the second half,
                    // using a LiveSiteExportTarget built from the default farm's browser and the
                    // target object.
                    var totalExportedItems = ExportFarmObjectsToFolder(
                        dispatcher, 
                        enumerator, 
                        50, 
                        new LiveSiteExportTarget(TheModel.DefaultFarm.GetBrowser(), TheModel.TargetFarmObject));                    

                    ImportFarmObjectToLiveSite(dispatcher, totalExportedItems, 50, 50);
                }
                catch (Exception e)
                {
                    TheFailedFlag = true;
                    // Sets the flag before posting the error, so OnExtractFinished, posted after
                    // this, reports failure.
                    dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => TheController.DisplayCriticalError(e)));
                }
                // Called after the try/catch, so the page always gets its closing state, whether
                // the run succeeded or failed.
                OnExtractFinished(dispatcher);
            });
        }

        private void RunExportInternal(IEnumerable<ObjectToExtract> enumerator, int extractCount)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            ThreadPool.QueueUserWorkItem(delegate
            {
                try
                {
                    // The whole bar belongs to this single stage, and a null target is passed to
                    // the exporter.
                    ExportFarmObjectsToFolder(
                        dispatcher,
                        enumerator,
                        100,
                        null);
                }
                catch (Exception e)
                {
                    TheFailedFlag = true;
                    dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => TheController.DisplayCriticalError(e)));
                }
                OnExtractFinished(dispatcher);
            });
        }

        /// <summary>
        /// Scans each selected item in turn on the worker thread, logging a scanning line per item,
        /// and returns the combined list used for the item and byte totals.
        /// </summary>
        private List<AttachmentInfo> GetAttachmentInfos(Dispatcher dispatcher, IEnumerable<ObjectToExtract> items)
        {
            var attachments = new List<AttachmentInfo>();
            foreach (var item in items)
            {
                // Copied into a local so each posted lambda formats its own item.
                var localItem = item;
                dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                    {
                        TheFormatter.AddScanningForAttachments(DataExtractor.Models.Tools.FormatFarmObjectName(localItem.TheFarmObject));                                                       
                        UpdateLogs();
                    }));                
                var attachmentsInner = FindAttachments(item.TheFarmObject, dispatcher, "");
                attachments.AddRange(attachmentsInner);
            }
            return attachments;
        }

        /// <summary>
        /// Sums the reported lengths to get the byte total for the progress bar.
        /// </summary>
        private long GetTotalSize(IEnumerable<AttachmentInfo> attachments)
        {
            long size = 0;
            foreach (var attachment in attachments)
            {
                size += attachment.Length;
            }
            return size;
        }

        /// <summary>
        /// A progress fraction read by the progress bar.
        /// </summary>
        internal interface Progress
        {
            double Value { get; }
        }

        /// <summary>
        /// Counts processed units against a fixed total. Add uses Interlocked because the byte
        /// callback runs on two copy threads at once.
        /// </summary>
        internal class LongProgress : Progress
        {
            private long TheTotal;
            private long TheProcessed;

            public LongProgress(long total)
            {
                this.TheTotal = total;
            }

            public void Add(long delta)
            {
                Interlocked.Add(ref this.TheProcessed, delta);
            }

            /// <summary>
            /// An empty total counts as complete (1.0). Otherwise the result is processed over
            /// total, for example 250 of 1000 gives 0.25.
            /// </summary>
            public virtual double Value { get { return (this.Total == 0) ? 1.0 : ((double)this.Processed) / ((double)this.Total); } }

            public long Total { get { return this.TheTotal; } }

            public long Processed { get { return Interlocked.Read(ref this.TheProcessed); } }
        }

        /// <summary>
        /// Scales the base fraction by Weight so that several weighted parts can be added into one
        /// total.
        /// </summary>
        internal class WeightedLongProgress : LongProgress
        {
            public double Weight = 1.0;

            public WeightedLongProgress(long total) : base(total) { }
            public WeightedLongProgress(long total, double weight) : base(total) { Weight = weight; }

            public override double Value { get { return base.Value * Weight; } }
        }

        internal class CompositeProgress : Progress
        {
            public WeightedLongProgress Items;
            public WeightedLongProgress Bytes;

            public CompositeProgress(long totalItems, long totalBytes)
            {
                // Items weigh 0.3 and bytes 0.7, so the sum reaches 1.0 when both are complete.
                // For example, 5 of 10 items and 700 of 1000 bytes gives 0.15 + 0.49 = 0.64.
                this.Items = new WeightedLongProgress(totalItems, 0.3);
                this.Bytes = new WeightedLongProgress(totalBytes, 1.0 - this.Items.Weight);
            }

            public double Value { get { return this.Items.Value + this.Bytes.Value; } }
        }

        /// <summary>
        /// Measures how fast a value changes, using the time since the previous update.
        /// </summary>
        internal class RateMeter 
        {
            Stopwatch Timer = new Stopwatch();
            double LastValue;
            double Rate;
            public RateMeter() { }
            public void Start() { Timer.Start(); }
            public static RateMeter StartNew() { var meter = new RateMeter(); meter.Start(); return meter; }
            public void Update(double value) { 
                double t = Timer.Elapsed.TotalSeconds;
                // When no time has passed, the update is ignored, which avoids dividing by zero.
                if (t != 0) { 
                    // For example, a rise of 3,000,000 over 0.5 s gives a rate of 6,000,000 per
                    // second. The timer restarts, so the next rate covers only the following
                    // interval.
                    Rate = (value - LastValue) / t; 
                    LastValue = value;
                    Timer.Restart();
                }
            } 

            public TimeSpan Elapsed { get { return Timer.Elapsed; } }
            public double Value { get { return Rate; } }
        }

        /// <summary>
        /// Smooths a value exponentially, weighting each new sample by the time since the last
        /// update relative to ThePeriod.
        /// </summary>
        internal class LowPassFilter
        {
            Stopwatch Timer = Stopwatch.StartNew();
            TimeSpan ThePeriod;
            double TheValue;
            public LowPassFilter(TimeSpan period) { ThePeriod = period; }
            public void Update(double value) {
                if (!Timer.IsRunning)
                {
                    TheValue = value;
                }
                // With a 5 s period and 1 s since the last update, the new value is 0.2 × sample +
                // 0.8 × old. After a gap of 5 s or more the sample replaces the old value
                // outright.
                double coefficient = Timer.Elapsed.TotalSeconds / ThePeriod.TotalSeconds;
                if (coefficient >= 1) { coefficient = 1; }
                TheValue = value * coefficient + TheValue * (1 - coefficient);
                Timer.Restart();
            } 

            public double Value { get { return TheValue; } }
        }


        /// <summary>
        /// Invoke blocks the calling copy thread until the UI thread has run the update. The meter
        /// and filter are then changed only on the UI thread, even though two copy threads call
        /// this.
        /// </summary>
        private void UpdateProgress(Dispatcher dispatcher, CompositeProgress progress, RateMeter rateMeter, LowPassFilter bytesRate, Stopwatch operationTimer)
        {
            dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
            {                
                // The composite fraction runs from 0 to 1, so it is scaled to the bar's 0–100
                // range.
                TheOverallProgressBar.Value = progress.Value * 100;
                rateMeter.Update(progress.Bytes.Value * progress.Bytes.Total);
                bytesRate.Update(rateMeter.Value);
            }));
        }

        /// <summary>
        /// Run the content extraction operation.
        /// </summary>
        private void RunExtractInternal(IEnumerable<ObjectToExtract> items)
        {
            var dispatcher = Dispatcher.CurrentDispatcher;
            // Clears again at the start of each AsIs run, so skipped items from an earlier run on
            // this activation are not reported twice.
            SkippedAttachments.Clear();
            ThreadPool.QueueUserWorkItem(delegate
                                             {
                                                 try
                                                 {
                                                     // When the credential store holds credentials for
                                                     // the target folder, a NetAddConnection with them is
                                                     // kept open for the whole copy; otherwise connector
                                                     // is null, which using accepts.
                                                     var netCredentials = TheModel.CredentialStorage.GetNetworkCredentials(TheModel.TargetFolder);
                                                     NetAddConnection connector = (netCredentials != null) ? new NetAddConnection(TheModel.TargetFolder, netCredentials) : null;
                                                     using (connector)
                                                     {
                                                         // The scan runs to completion before any copy
                                                         // starts, so the bar's item and byte totals are
                                                         // known in advance.
                                                         var attachments = GetAttachmentInfos(dispatcher, items);
                                                         var stopwatch = Stopwatch.StartNew();
                                                         var progress = new CompositeProgress(attachments.Count, GetTotalSize(attachments));
                                                         var rateMeter = RateMeter.StartNew();
                                                         var rateFilter = new LowPassFilter(TimeSpan.FromSeconds(5));

                                                         // Items are exported one after another; within an
                                                         // item, up to two files copy in parallel.
                                                         foreach (var item in items)
                                                         {
                                                             dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                             {                                                                 
                                                                 TheFormatter.AddLineBreak();
                                                                 UpdateLogs();
                                                             }));
                                                             ExportStreams(
                                                                 item.TheFarmObject,
                                                                 "",
                                                                 x => {
                                                                     progress.Bytes.Add(x);
                                                                     // Byte progress updates the UI only after more than
                                                                     // 100 ms since the rate meter last restarted, so
                                                                     // small chunks do not each call the blocking Invoke.
                                                                     if (rateMeter.Elapsed.TotalMilliseconds > 100)
                                                                     {
                                                                         UpdateProgress(dispatcher, progress, rateMeter, rateFilter, stopwatch);
                                                                     }
                                                                 },
                                                                 startedAttachment => dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                                 {
                                                                     TheFormatter.AddExtractingItem(startedAttachment.Path);
                                                                     UpdateLogs();
                                                                 })),
                                                                 attachment => {
                                                                     // Each finished item updates the bar even within the
                                                                     // 100 ms window, so the count advances for small
                                                                     // files.
                                                                     progress.Items.Add(1);
                                                                     UpdateProgress(dispatcher, progress, rateMeter, rateFilter, stopwatch);
                                                                     dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                                      {
                                                                          TheFormatter.AddExtractedItem(attachment.Path);                                                                          
                                                                          UpdateLogs();
                                                                      }));
                                                                 },
                                                                 skippedAttachment => SkippedAttachments.Add(skippedAttachment),
                                                                 e =>                                                                     
                                                                     dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => TheController.DisplayCriticalError(e))));
                                                             // ExportStreams returns early once a copy fails;
                                                             // this stops the remaining items as well.
                                                             if (TheFailedFlag)
                                                             {
                                                                 break;
                                                             }
                                                         }
                                                     }
                                                 }
                                                 catch (Exception e)
                                                 {
                                                     TheFailedFlag = true;
                                                     dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() => TheController.DisplayCriticalError(e)));
                                                 }
                                                 // Always posted after the work, including after a
                                                 // failure, so the Close text and the Back button are
                                                 // restored.
                                                 OnExtractFinished(dispatcher);
                                             });
        }

        private void OnExtractFinished(Dispatcher dispatcher)
        {
            dispatcher.BeginInvoke(DispatcherPriority.Background, new ThreadStart(() =>
                                                                                      {
                                                                                          TheController.SetCancelText(DataExtractor.Properties.Resources.CommonCloseText);
                                                                                          TheController.CanGoBack = true;

                                                                                          // Success requires no failure and no skipped items.
                                                                                          // Skipped items without a failure turn the bar red;
                                                                                          // a failure turns it brown. Outside AsIs runs no
                                                                                          // items are skipped, so only the flag decides.
                                                                                          if (!TheFailedFlag && (SkippedAttachments.Count == 0))
                                                                                          {
                                                                                              TheFormatter.AddAllOk();
                                                                                              // A link to the output folder is added only when a
                                                                                              // target folder is set.
                                                                                              if (TheModel.TargetFolder != null)
                                                                                                  TheFormatter.AddHyperlink(TheModel.TargetFolder);
                                                                                          }
                                                                                          else if (!TheFailedFlag && SkippedAttachments.Count > 0)
                                                                                          {
                                                                                              foreach (var skippedAttachment in SkippedAttachments)
                                                                                              {
                                                                                                  TheFormatter.AddSkippedItem(skippedAttachment.Path);                                                                                                  
                                                                                              }
                                                                                              TheFormatter.AddMessageForSkippedItems();
                                                                                              TheOverallProgressBar.Value = 100;
                                                                                              TheOverallProgressBar.Foreground = Brushes.Red;
                                                                                              if (TheModel.TargetFolder != null)
                                                                                                  TheFormatter.AddHyperlink(TheModel.TargetFolder);
                                                                                          }
                                                                                          else
                                                                                          {
                                                                                              TheFormatter.AddError();
                                                                                              TheOverallProgressBar.Value = 100;
                                                                                              TheOverallProgressBar.Foreground = Brushes.Brown;
                                                                                          }
                                                                                          UpdateLogs();
                                                                                      }));
        }

		private FarmObjectExporter Extract(IEnumerable<ObjectToExtract> enumerator, TrueExportTarget trueExportTarget)
        {
                // Credentials are looked up only for a non-null target folder; otherwise the
                // exporter gets a null folder and null credentials.
                var targetFolder = TheModel.TargetFolder;
                NetworkCredential netCredentials = null;
                if (targetFolder != null)
                    netCredentials = TheModel.CredentialStorage.GetNetworkCredentials(targetFolder);
            
            return new FarmObjectExporter(TheModel.GetFarmWithDB(), targetFolder, netCredentials, enumerator, trueExportTarget);
        }

        private FarmObjectImporter Import()
        {
                // Same credential rule as Extract; the importer reads from the folder the export
                // wrote to.
                var targetFolder = TheModel.TargetFolder;
                NetworkCredential netCredentials = null;
                if (targetFolder != null)
                    netCredentials = TheModel.CredentialStorage.GetNetworkCredentials(targetFolder);

                return new FarmObjectImporter(TheModel.DefaultFarm, targetFolder, netCredentials, TheModel.TargetFarmObject);
        }

        /// <summary>
        /// Replaces the whole document with the formatter's current log and scrolls to the end.
        /// Every caller runs it inside a dispatcher callback, because it touches the text box.
        /// </summary>
        private void UpdateLogs()
        {
           TheProgressDescriptionTextBox.Document = TheFormatter.FormatExtractionProgress();
           TheProgressDescriptionTextBox.ScrollToEnd();
        }
        #endregion
    }
}
