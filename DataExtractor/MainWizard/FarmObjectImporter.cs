/*
 * Sets up and starts an import of one farm object through the farm's site collection importer. A
 * local target folder is shared first, then the location and optional credentials are set, and
 * Start is called from the constructor. The other methods forward progress queries to the
 * importer. Dispose unshares the folder and disposes the importer, and if setup throws, Dispose
 * runs before the exception is rethrown.
 */
using System;
using System.Collections.Generic;

using Zenbevel.Sharepoint.Client;

using DataExtractor.Models;

namespace DataExtractor.MainWizard
{
    public class FarmObjectImporter : IDisposable
    {
        private Farm TheFarm;
        private string TheTargetPath;

        private SiteCollectionImporter TheInternalImporter;

        public FarmObjectImporter(Farm farm, string targetPath, DataExtractor.Models.NetworkCredential credentials, FarmObject farmObject)
        {
            TheFarm = farm;            
            TheTargetPath = targetPath;

            try
            {
                TheInternalImporter = TheFarm.GetImporter();

                // Settings
                ImportSettings settings = TheInternalImporter.GetSettings();

                if (TheTargetPath != null)
                {
                    if (!FolderChecker.IsNetworkPath(TheTargetPath))
                    {
                        // The share is granted only to the account that reaches it: the folder
                        // credentials' account, else the current user.
                        var account = credentials != null ? Tools.ParseUserPathIntoDomainAndUserName(credentials.UserName)
                            : Tuple.Create(Environment.UserDomainName, Environment.UserName);
                        // ShareFolder's result replaces targetPath, so the checks and FileLocation
                        // below see the shared location. TheTargetPath keeps the local folder for
                        // Dispose.
                        targetPath = Zenbevel.Net.ShareFolderUtility.ShareFolder(targetPath, "ZenbevelShare",
                            account.Item1, account.Item2);
                    }

                    settings.FileLocation = targetPath;
                }

                if (!String.IsNullOrEmpty(targetPath) && FolderChecker.IsNetworkPath(targetPath) && credentials != null)
                {    
                    // A new NetCredentials object is assigned here before the user and password
                    // are filled in.
                    settings.FileLocationCredentials = new NetCredentials();
                    settings.FileLocationCredentials.User = credentials.UserName;
                    settings.FileLocationCredentials.Password = credentials.Password;
                }

                // The import runs from this single root object.
                settings.RootObject = farmObject;

                // Run
                TheInternalImporter.SetSettings(settings);
                TheInternalImporter.Start();
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Also called from the constructor on failure, possibly before the importer is assigned.
        /// Errors from UnshareFolder are ignored so the importer is still disposed.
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

            if (TheInternalImporter != null) 
            {
                TheInternalImporter.Dispose();
            }
        }

        public DeploymentStatus GetLastStatus()
        {
            return TheInternalImporter.GetLastStatus();
        }

        public DeploymentError GetLastError()
        {
            return TheInternalImporter.GetLastError();
        }

        public List<DeploymentError> GetAllErrors()
        {
            return TheInternalImporter.GetAllImportErrors();
        }

        public bool IsFinished()
        {
            return TheInternalImporter.IsFinished();
        }
    }
}
