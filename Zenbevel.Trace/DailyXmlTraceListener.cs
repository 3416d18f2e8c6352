/*
 * Writes XML trace output to one file per day and per listener instance, and prunes old days.
 * Every overridden write entry point first runs PerformMaintenanceTasks. Under a lock, that method
 * opens today's file when none is open or the date has changed, then deletes files from earlier
 * dates beyond the MaxTraceDayCount most recent ones. Files come from a FolderedLocalFileStorage
 * rooted at the folder from LogFolderProvider and keyed by a Guid made per listener object.
 * MaxTraceDayCount is read lazily from the configuration attribute of that name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Security.Permissions;

namespace Zenbevel.Trace
{
    /// <summary>
    /// Declares to hosts that the class performs synchronization, matching the lock in
    /// PerformMaintenanceTasks.
    /// </summary>
    [HostProtection(SecurityAction.LinkDemand, Synchronization = true)]
    public class DailyXmlTraceListener : XmlWriterTraceListener
    {
        /// <summary>
        /// Null until MaxTraceDayCount is first read, then it caches the loaded value.
        /// </summary>
        Nullable<int> MaxTraceDayCountValue = null;
        /// <summary>
        /// A fresh ID per listener object means a restart on the same day writes a new file beside
        /// the earlier one instead of truncating it.
        /// </summary>
        Guid InstanceID;
        FileStorage Files;
        File CurrentFile;

        /// <summary>
        /// The field initializer runs before the constructor body, so the folder is known when the
        /// storage is built.
        /// </summary>
        private string LogFolder = LogFolderProvider.Get();

        /// <summary>
        /// The base class gets a throw-away MemoryStream only so it has a writer; the first write's
        /// SwitchToNewFile closes that writer and replaces it with the real file, once configuration
        /// has filled Attributes.
        /// </summary>
        public DailyXmlTraceListener() : base(new MemoryStream()) { 
            this.InstanceID = Guid.NewGuid();
            this.Files = new FolderedLocalFileStorage(LogFolder);
        }
        public DailyXmlTraceListener(string name)
            : this()
        {
            this.Name = name;
        }

        public int MaxTraceDayCount {
            get {
                // Read on first use rather than in the constructor, because Attributes are filled
                // by configuration only after construction.
                if (!MaxTraceDayCountValue.HasValue) {
                    int value = LoadAttribute("MaxTraceDayCount", 0);
                    // A negative or missing value becomes 0, and with 0 every file dated before
                    // today is removed.
                    if (value < 0) {
                        value = 0;
                    }
                    MaxTraceDayCount = value; // it's also need to remember value
                }
                return MaxTraceDayCountValue.Value;
            }
            set {
                MaxTraceDayCountValue = value;
            }
        }

        protected override string[] GetSupportedAttributes() {
            return new String[] { "MaxTraceDayCount" };
        }

        private T LoadAttribute<T>(string attributeName, T defaultValue) {
            T attributeValue = defaultValue;
            if (this.Attributes.ContainsKey(attributeName)) {
                string attributeValueString = this.Attributes[attributeName];
                if (!string.IsNullOrEmpty(attributeValueString)) {
                    // A string the converter cannot parse throws; when this is reached from
                    // RemoveExpiredFiles, SwitchToNewFile catches it.
                    attributeValue = (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromString(attributeValueString);
                }
            }
            return attributeValue;
        }

        private void PerformMaintenanceTasks() {
            // Serializes the check and the file switch across threads writing at the same time.
            lock (this) {
                // The check runs on every write, so the first message, and the first after midnight,
                // opens the day's file before it is written.
                DateTime date = DateTime.Today;

                // Switch to new day
                if (this.CurrentFile == null || this.IsCurrentLogFileExpired(date))
                    this.SwitchToNewFile(date);
            }
        }

        private void SwitchToNewFile(DateTime today) {
            // The new file is opened before cleanup, so a failure while deleting old files does
            // not stop logging.
            this.OpenNewLogFile(today);
            try {
                this.RemoveExpiredFiles(today);
            } catch (Exception e) {
                // Here you make sure both your file and avoid infinite 
                // recursion when this exception is being handled.
            }
        }

        private bool IsCurrentLogFileExpired(DateTime actualDate) {
            DateTime date = this.CurrentFile.Date;

            // Only the calendar parts are compared; the stored date is DateTime.Today, so its time
            // is always midnight.
            return date.Year != actualDate.Year ||
                   date.Month != actualDate.Month ||
                   date.Day != actualDate.Day;
        }

        private void OpenNewLogFile(DateTime date) {
            File file = this.Files.GetFile(this.InstanceID, date);

            // Closing the old writer flushes the previous day's file, or discards the initial
            // MemoryStream on the first switch.
            this.Writer.Close();
            this.Writer = new StreamWriter(file.Create());
            this.CurrentFile = file;
        }

        private void RemoveExpiredFiles(DateTime actualDate) {
            SortedDictionary<DateTime, List<File>> filesByDate =
                new SortedDictionary<DateTime, List<File>>();

            foreach (File file in this.Files.GetFiles()) {
                // Only dates strictly before today are grouped. Today's files, including the one
                // just opened and those of other instances, are never deleted and do not count
                // toward the limit.
                if (file.Date < actualDate) {
                    if (!filesByDate.ContainsKey(file.Date)) {
                        List <File> files = new List<File>();
                        filesByDate.Add(file.Date, files);
                    }

                    filesByDate[file.Date].Add(file);
                }
            }

            // Example: with MaxTraceDayCount 3 and five past dates, 2 days expire.
            // SortedDictionary iterates in ascending order, so the two oldest dates are deleted
            // and the three newest are kept.
            int expiredDayCount = filesByDate.Count > this.MaxTraceDayCount ? filesByDate.Count - this.MaxTraceDayCount : 0;
            if (expiredDayCount > 0) {
                foreach (List<File> files in filesByDate.Values) {
                    foreach (File file in files) {
                        try {
                            // A file that cannot be deleted, such as one still open elsewhere, is
                            // skipped so the remaining files are still processed.
                            file.Delete();
                        } catch (Exception e) {
                            // Here you make sure both your file and avoid infinite 
                            // recursion when this exception is being handled.
                        }
                    }

                    if (--expiredDayCount == 0) break;
                }
            }
        }

        #region methods having the maintenance task injected

        public override void Fail(string message, string detailMessage) {
            this.PerformMaintenanceTasks();
            base.Fail(message, detailMessage);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, object data) {
            this.PerformMaintenanceTasks();
            base.TraceData(eventCache, source, eventType, id, data);
        }

        public override void TraceData(TraceEventCache eventCache, string source, TraceEventType eventType, int id, params object[] data) {
            this.PerformMaintenanceTasks();
            base.TraceData(eventCache, source, eventType, id, data);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message) {
            this.PerformMaintenanceTasks();
            base.TraceEvent(eventCache, source, eventType, id, message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args) {
            this.PerformMaintenanceTasks();
            base.TraceEvent(eventCache, source, eventType, id, format, args);
        }

        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId) {
            this.PerformMaintenanceTasks();
            base.TraceTransfer(eventCache, source, id, message, relatedActivityId);
        }

        public override void Write(string message) {
            this.PerformMaintenanceTasks();
            base.Write(message);
        }

        public override void WriteLine(string message) {
            this.PerformMaintenanceTasks();
            base.WriteLine(message);
        }

        #endregion
    }
}
