/*
 * Abstracts dated log files and their storage, with a local-disk implementation that lays files
 * out as BasePath, then a date folder, then the instance Guid plus the extension. GetFile only
 * builds a path and does not touch the disk. GetFiles scans BasePath recursively each time it is
 * enumerated, and turns each path that parses back into a Guid and a date into a LocalFile.
 * MakePath and ParsePath are inverses for a given set of settings, so files written with one
 * DateFormat or extension are not found under another.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Zenbevel.Trace
{
    public abstract class File
    {
        public abstract DateTime Date { get; }
        public abstract Guid InstanceID { get; }
        public abstract bool Exists { get; }
        public abstract Stream Create();
        public abstract void Delete();
    }

    public abstract class FileStorage
    {
        public abstract File GetFile(Guid instanceID, DateTime date);
        public abstract IEnumerable<File> GetFiles();
    }

    /// <summary>
    /// A struct, so each LocalFile and enumerator keeps its own copy; changing the storage's
    /// Settings later affects only files obtained afterwards.
    /// </summary>
    public struct LocalFileStorageSettings
    {
        public string BasePath;
        public string DateFormat;
        public string FileExtension;

        public static LocalFileStorageSettings GetDefault() {
            LocalFileStorageSettings settings;
            // An empty BasePath makes every path relative to the process's current directory.
            settings.BasePath      = string.Empty;
            settings.DateFormat    = "yyyy-MM-dd";
            settings.FileExtension = ".svclog";
            return settings;
        }
    }

    public class FolderedLocalFileStorage : FileStorage
    {
        /// <summary>
        /// A public field rather than a property, so its members can be assigned in place, as the
        /// constructor below does.
        /// </summary>
        public LocalFileStorageSettings Settings = LocalFileStorageSettings.GetDefault();

        public FolderedLocalFileStorage() { }
        public FolderedLocalFileStorage(string basePath) : this() {
            this.Settings.BasePath = basePath;
        }

        #region class Local File

        class LocalFile : File
        {
            LocalFileStorageSettings Settings;
            DateTime TheDate;
            Guid TheInstanceID;
            string Path;

            public LocalFile(LocalFileStorageSettings settings, Guid instanceID, DateTime date) {
                this.Settings = settings;
                this.TheInstanceID = instanceID;
                this.TheDate = date;
                // The path is fixed here; Exists, Create and Delete all use it.
                this.Path = MakePath(this.Settings, InstanceID, Date);
            }

            public override DateTime Date {
                get {
                    return this.TheDate;
                }
            }

            public override Guid InstanceID {
                get { return this.TheInstanceID; }
            }

            public override bool Exists {
                get {
                    return System.IO.File.Exists(this.Path);
                }
            }

            public override Stream Create() {
                // Creates the date folder on demand; FileMode.Create truncates an existing file at
                // the same path.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(this.Path));
                return new System.IO.FileStream(this.Path, FileMode.Create);
            }

            public override void Delete() {
                System.IO.File.Delete(this.Path);

                string directoryName = System.IO.Path.GetDirectoryName(this.Path);
                // The date folder is removed once it holds no files or subfolders, so deleting a
                // day's last file leaves no empty folder behind.
                if (System.IO.Directory.GetFiles(directoryName).Length == 0 &&
                    System.IO.Directory.GetDirectories(directoryName).Length == 0) {
                        Directory.Delete(directoryName);
                }
            }
        }

        #endregion

        #region class File enumerator

        class FileEnumerator : IEnumerator<File>
        {
            LocalFileStorageSettings Settings;
            IEnumerator<string> CurrentFilePath;

            DateTime CurrentDate;
            Guid CurrentInstanceID;

            public FileEnumerator(LocalFileStorageSettings settings) {
                this.Settings = settings;
                // All matching files, including those in subfolders, are listed at once when
                // enumeration begins; files created later are not seen. A missing BasePath makes
                // Directory.GetFiles throw.
                string[] fileList = System.IO.Directory.GetFiles(this.Settings.BasePath, "*" + this.Settings.FileExtension,
                    System.IO.SearchOption.AllDirectories);
                this.CurrentFilePath = ((IEnumerable<string>)fileList).GetEnumerator();
            }

            #region IEnumerator<File> Members

            public File Current {
                get {
                    // A new LocalFile is built on each read from the last parsed ID and date; its
                    // path is rebuilt with MakePath rather than taken from the scan.
                    return new FolderedLocalFileStorage.LocalFile(this.Settings, this.CurrentInstanceID, this.CurrentDate);
                }
            }

            #endregion

            #region IEnumerator Members

            object System.Collections.IEnumerator.Current {
                get { return this.Current; }
            }

            public void Reset() {
                this.CurrentFilePath.Reset();
            }

            public bool MoveNext() {
                // Paths that do not parse, such as a file with the right extension but a name that
                // is not a Guid, are skipped silently.
                while (this.CurrentFilePath.MoveNext()) {
                    string filePath = this.CurrentFilePath.Current;

                    if (FolderedLocalFileStorage.ParsePath(this.Settings, filePath, out this.CurrentInstanceID, out this.CurrentDate)) {
                        return true;
                    }
                }
                return false;
            }

            #endregion

            #region IDisposable Members

            public void Dispose() {
                this.CurrentFilePath.Dispose();
            }

            #endregion
        }

        class FileSequence : IEnumerable<File>
        {
            LocalFileStorageSettings Settings;

            public FileSequence(LocalFileStorageSettings settings) {
                this.Settings = settings;
            }

            #region IEnumerable<File> Members

            public IEnumerator<File> GetEnumerator() {
                return new FolderedLocalFileStorage.FileEnumerator(this.Settings);
            }

            #endregion

            #region IEnumerable Members

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
                return this.GetEnumerator();
            }

            #endregion
        }

        #endregion

        #region FileStorage Members

        public override File GetFile(Guid instanceID, DateTime date) {
            return new FolderedLocalFileStorage.LocalFile(this.Settings, instanceID, date);
        }

        public override IEnumerable<File> GetFiles() {
            return new FolderedLocalFileStorage.FileSequence(this.Settings);
        }

        #endregion

        #region - Path parsing And making -

        /// <summary>
        /// Example: BasePath C:\Logs\App with the default settings gives C:\Logs\App\&lt;date as
        /// yyyy-MM-dd&gt;\&lt;guid&gt;.svclog. ChangeExtension appends the extension because a Guid
        /// string contains no dot.
        /// </summary>
        static string MakePath(LocalFileStorageSettings settings, Guid instanceID, DateTime date) {
            string path = settings.BasePath;
            path = Path.Combine(path, date.ToString(settings.DateFormat));
            path = Path.Combine(path, instanceID.ToString());
            path = Path.ChangeExtension(path, settings.FileExtension);
            return path;
        }

        static bool ParsePath(LocalFileStorageSettings settings, string path, out Guid instanceID, out DateTime date) {
            instanceID = Guid.Empty;
            date = DateTime.MinValue;

            string extension = Path.GetExtension(path);
            string instanceIDString = Path.GetFileNameWithoutExtension(path);

            if (extension != settings.FileExtension)
                return false;

            // Restricts names to the length of a Guid in its default hyphenated form, rejecting
            // the other forms the Guid constructor would accept.
            if (instanceIDString.Length != Guid.Empty.ToString().Length)
                return false;

            try {
                instanceID = new Guid(instanceIDString);
            } catch {
                return false;
            }

            // The date comes from the immediate parent folder name, parsed exactly and with the
            // invariant culture, so a file inside a folder whose name is not a date is rejected.
            string dateString = Path.GetFileName(Path.GetDirectoryName(path));
            if (!DateTime.TryParseExact(dateString, settings.DateFormat, System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None, out date)) {
                return false;
            }

            return true;
        }

        #endregion
    }
}
