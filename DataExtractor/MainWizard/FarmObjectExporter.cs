/*
 * Sets up and starts an export of the chosen farm objects through the farm's site collection
 * exporter, then lets callers poll its progress. The constructor does all the work: it gets the
 * exporter, shares a local target folder so it can be reached as a network location, and fills in
 * the location, credentials, log path and export object list. It then calls Start. The status
 * methods forward to that exporter, and Dispose removes the share and disposes the exporter. A
 * failing constructor calls Dispose itself before rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Zenbevel.Sharepoint.Client;

using DataExtractor.Models;

namespace DataExtractor.MainWizard
{
    public class FarmObjectExporter : IDisposable
    {
        private Farm TheFarm;
        /// <summary>
        /// Keeps the path as passed in, never the share path, so Dispose unshares the original
        /// folder.
        /// </summary>
        private string TheTargetPath;

        private SiteCollectionExporter TheInternalExporter;

        public FarmObjectExporter(Farm farm, string targetPath, DataExtractor.Models.NetworkCredential credentials,
            IEnumerable<ObjectToExtract> enumerator, TrueExportTarget trueExportTarget)
        {
            TheFarm = farm;            
            TheTargetPath = targetPath;

            try
            {
                TheInternalExporter = TheFarm.GetExporter();

                // Settings
                ExportSettings settings = TheInternalExporter.GetSettings();

                if (TheTargetPath != null)
                {
                    // A path that is not a network path is shared first. From here on, targetPath
                    // holds the value ShareFolder returns, not the local folder.
                    if (!FolderChecker.IsNetworkPath(TheTargetPath))
                    {
                        // The share is granted only to the account that reaches it: the folder
                        // credentials' account, else the current user.
                        var account = credentials != null ? Tools.ParseUserPathIntoDomainAndUserName(credentials.UserName)
                            : Tuple.Create(Environment.UserDomainName, Environment.UserName);
                        targetPath = Zenbevel.Net.ShareFolderUtility.ShareFolder(TheTargetPath, "ZenbevelShare",
                            account.Item1, account.Item2);
                    }

                    settings.FileLocation = targetPath;
                }

                // Checks targetPath, which after sharing holds the shared location. Credentials
                // are copied only when that location counts as a network path and some were given.
                if (!String.IsNullOrEmpty(targetPath) && FolderChecker.IsNetworkPath(targetPath) && credentials != null)
                {
                    settings.FileLocationCredentials.User = credentials.UserName;
                    settings.FileLocationCredentials.Password = credentials.Password;
                }

                // The log goes into whatever FileLocation holds here, which is the value from
                // GetSettings when no target path was given.
                settings.LogFilePath = System.IO.Path.Combine(settings.FileLocation, "aspe_export.log");

                // Obtain objects to export
                var exportObjects = GetExportObjects(enumerator);
                settings.ExportObjects = TheInternalExporter.GetSuportedObjects(exportObjects);

                if (trueExportTarget != null)
                {
                    // Extra objects from the export target, such as parents missing on a live
                    // site, are appended after the supported list is built, so they do not pass
                    // through GetSuportedObjects.
                    var additionalObjects = trueExportTarget.GetAdditionalExportObjects(TheInternalExporter, settings.ExportObjects);
                    additionalObjects.ToList().ForEach(x => settings.ExportObjects.Add(x));
                }

                TheInternalExporter.SetSettings(settings);
                TheInternalExporter.Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Needs TheInternalExporter to be set already. Every TheFarmObject goes into a
        /// FarmObjectCollection, and each collection entry becomes an ExportObject through the
        /// exporter.
        /// </summary>
        private List<ExportObject> GetExportObjects(IEnumerable<ObjectToExtract> enumerator)
        {
            // Get unique set of farm objects, to eliminate
            // different object in one web application that are are placed in one storage
            FarmObjectCollection farmObjects = new FarmObjectCollection();
            enumerator.ToList().ForEach(x => farmObjects.Add(x.TheFarmObject));

            // Cast farm object to export object
            List<ExportObject> exportObjects = new List<ExportObject>();
            farmObjects.ToList().ForEach(x => exportObjects.Add(TheInternalExporter.GetExportObject(x)));
            return exportObjects;
        }

        /// <summary>
        /// Can run from the constructor's catch before the exporter exists, hence the null check.
        /// Any error from UnshareFolder is ignored, including for a path that was never shared, so
        /// the exporter is still disposed.
        /// </summary>
        public void Dispose()
        {
            try
            {
                Zenbevel.Net.ShareFolderUtility.UnshareFolder(TheTargetPath);
            }
            catch
            {
            }

            if (TheInternalExporter != null) 
            {
                TheInternalExporter.Dispose();
            }
        }

        public DeploymentStatus GetLastStatus()
        {
            return TheInternalExporter.GetLastStatus();
        }

        public DeploymentError GetLastError()
        {
            return TheInternalExporter.GetLastError();
        }

        public List<DeploymentError> GetAllErrors()
        {
            return TheInternalExporter.GetAllExportErrors();
        }

        public bool IsFinished()
        {
            return TheInternalExporter.IsFinished();
        }
    }
}
