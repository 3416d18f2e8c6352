/*
 * Holds everything a multi-page wizard collects: the agent connection, how the source database is
 * found and chosen, the backup, the target, and the objects to extract. It turns that selection
 * into a connected Farm for the chosen database. Each page stores its choice through a SetPage…
 * method, and several of those first drop the cached database farm or unmount a previously mounted
 * database, so a changed choice never reuses an old connection. ConnectToFarmWithDBEx reads the
 * stored choices, checks permissions and content, mounts files or a backup when needed, and caches
 * the result in TheFarmWithDB until a setter or Dispose clears it. Dispose then releases the
 * database farm, the mounted databases, and the agent farm and logon.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Zenbevel.CommandLine;
using Zenbevel.Exceptions.Console;
using Zenbevel.MsSql;
using Zenbevel.Net;
using Zenbevel.Sharepoint.Client;
using Zenbevel.Wcf;
using DataExtractor.Models;
using DataExtractor.Properties;
using Microsoft.Win32;

namespace DataExtractor.MainWizard
{
    public class MainWizardModel
    {
        /// <summary>
        /// Only ToLiveSite is tested in this class, where it makes TargetFolder return null.
        /// </summary>
        public enum DataExtractionWay
        {
            AsIs,
            InSharePointFormat,
            ToLiveSite
        }

        /// <summary>
        /// Picks the top-level branch of ConnectToFarmWithDBEx. ByDocumentContainer mounts the
        /// selected backup; ByKnownDatabase goes on to consult DatabaseSelectionWay.
        /// </summary>
        public enum DatabaseFindingWay
        {
            ByDocumentContainer,
            ByKnownDatabase
        }

        /// <summary>
        /// Consulted only under ByKnownDatabase. FilesDB mounts DatabaseFiles, LocalDB and RemoteDB
        /// open an existing database, and LiveFarm reuses DefaultFarm.
        /// </summary>
        public enum DatabaseSelectionWay
        {
            LocalDB,
            RemoteDB,
            FilesDB,
            LiveFarm
        }

        private bool IsABRWayEnabledFlag;
        private bool IsIssueReportEnabledFlag;
        /// <summary>
        /// Starts true; the presence of the DisableSearchInAD registry value turns it off.
        /// </summary>
        private bool IsSearchInADEnabledFlag = true;
        /// <summary>
        /// Agent session passed to every AgentServicesProvider call; TryToDisposeFarm disposes it
        /// after the farm.
        /// </summary>
        private AgentLogon TheLogon = null;
        private Farm TheFarm;
        private FarmVersion TheFarmVersion;
        private System.Net.NetworkCredential TheAgentCredential;
        private Uri TheAgentUri;
        private FarmObject TheTargetFarmObject;
        private CatalogNodeBackup TheSelectedBackup;
        private List<ObjectToExtract> TheObjectsToExtract;
        private DataExtractionWay TheDataExtractionWay;
        private DatabaseInfo TheSelectedLocalDatabaseInfo = null;
        private InstanceInfo TheSelectedLocalInstanceInfo = null;
        private List<string> TheDatabaseFiles = null;
        /// <summary>
        /// Non-null while database files are attached by the FilesDB path; TryToUnmountFilesDB
        /// detaches them and resets this to null.
        /// </summary>
        private DatabaseInfo TheMountedFilesDatabaseInfo = null;
        private InstanceInfo TheSelectedFilesInstanceInfo;
        private DatabaseFindingWay TheDatabaseFindingWay = DatabaseFindingWay.ByKnownDatabase;
        private FarmObjectLocation TheOriginalFarmObjectInfo = null;
        private string TheVaultPath;
        private InstanceInfo TheSelectedBackupInstanceInfo;
        /// <summary>
        /// Filled through the out parameter of SqlDatabaseMounter.Mount. Non-null means a backup is
        /// mounted and must later be unmounted by TryToUnmountAbrDatabase.
        /// </summary>
        private MountedDatabase TheAbrMountedDatabase = null;
        private DatabaseInfo TheSelectedRemoteDatabaseInfo = null;
        private InstanceInfo TheSelectedRemoteInstanceInfo = null;
        /// <summary>
        /// Keyed by instance name for SQL credentials and by VaultPath for network credentials. An
        /// instance's entry is cleared when its permission check fails in ConnectToFarmWithDBEx.
        /// </summary>
        private CredentialStorage TheCredentialStorage = new CredentialStorage();
        private string TheTargetFolder;
        private FarmObject TheDocumentToRecoverTip;
        /// <summary>
        /// Cache of the farm built for the chosen database. In the LiveFarm case it is the same
        /// object as TheFarm, which is why disposal compares the two.
        /// </summary>
        private Farm TheFarmWithDB = null;
        private DatabaseSelectionWay TheDatabaseSelectionWay = DatabaseSelectionWay.LocalDB;

        /// <summary>
        /// The default extraction way is set before the registry is read; ReadRegistryParameters
        /// may override the field default of TheDatabaseFindingWay.
        /// </summary>
        public MainWizardModel()
        {
            TheDataExtractionWay = DataExtractionWay.AsIs;
            ReadRegistryParameters();
        }

        public bool IsABRWayEnabled { get { return IsABRWayEnabledFlag; } }
        public bool IsIssueReportEnabled { get { return IsIssueReportEnabledFlag; } }
        public bool IsSearchInADEnabled { get { return IsSearchInADEnabledFlag; } }

        public CredentialStorage CredentialStorage
        {
            get { return this.TheCredentialStorage; }
        }

        /// <summary>
        /// Same as ConnectToFarmWithDBEx but without progress messages.
        /// </summary>
        public Farm ConnectToFarmWithDB()
        {
            return ConnectToFarmWithDBEx(null);
        }

        /// <summary>
        /// Returns the cached farm when there is one; otherwise builds it from the stored
        /// selection. The callback, when not null, receives a progress text before each mount and
        /// attach step. Any failing check throws, and nothing is cached.
        /// </summary>
        public Farm ConnectToFarmWithDBEx(Action<string> callback)
        {
            if (this.TheFarmWithDB == null)
            {
                var endpoint = new WcfEndpoint(this.AgentUri, this.AgentCredential);
                if (this.FindingWay == DatabaseFindingWay.ByKnownDatabase)
                {
                    if (this.GetDatabaseSelectionWay() == DatabaseSelectionWay.FilesDB)
                    {
                        // Attaching files needs sysadmin on the instance. If the check fails, the
                        // stored credentials for that instance are cleared and the original
                        // exception is rethrown.
                        var credentials = this.CredentialStorage.GetCredentials(this.SelectedFilesInstanceInfo.Name);
                        try
                        {
                            this.CheckInstanceForEnoughPermissions(this.SelectedFilesInstanceInfo, credentials);
                        }
                        catch
                        {
                            this.CredentialStorage.ClearCredentials(this.SelectedFilesInstanceInfo.Name);
                            throw;
                        }
                        var db_connection = new ConnectionStringBuilder(this.SelectedFilesInstanceInfo);
                        db_connection.SetCredentials(credentials);
                        if (callback != null)
                        {
                            callback(Resources.GetFarmCallbackMountingDatabaseText);
                        }
                        // The mount happens before the content check. If the check throws,
                        // TheMountedFilesDatabaseInfo still records the mount, so
                        // TryToUnmountFilesDB can detach it later.
                        this.TheMountedFilesDatabaseInfo = DatabaseMounter.Mount(db_connection, this.DatabaseFiles.ToArray());
                        this.CheckDatabaseForSharepointContent(this.SelectedFilesInstanceInfo, this.TheMountedFilesDatabaseInfo, credentials);
                        if (callback != null)
                        {
                            callback(Resources.GetFarmCallbackAttachingDatabaseText);
                        }
                        this.TheFarmWithDB = AgentServicesProvider.GetFarm(this.TheLogon, this.SelectedFilesInstanceInfo, this.TheMountedFilesDatabaseInfo, credentials);
                    }
                    else if (this.GetDatabaseSelectionWay() == DatabaseSelectionWay.LocalDB)
                    {
                        var credentials = this.CredentialStorage.GetCredentials(this.SelectedLocalInstanceInfo.Name);
                        // An existing database needs only db_owner, not sysadmin. Unlike the files
                        // and backup paths, a failure here does not clear the stored credentials.
                        this.CheckUserRoleMemberForDatabase(this.SelectedLocalInstanceInfo, this.SelectedLocalDatabaseInfo, credentials, "db_owner");
                        this.CheckDatabaseForSharepointContent(this.SelectedLocalInstanceInfo, this.SelectedLocalDatabaseInfo, credentials);
                        if (callback != null)
                        {
                            callback(Resources.GetFarmCallbackAttachingDatabaseText);
                        }
                        this.TheFarmWithDB = AgentServicesProvider.GetFarm(this.TheLogon, this.SelectedLocalInstanceInfo, this.SelectedLocalDatabaseInfo, credentials);
                    }
                    else if (this.GetDatabaseSelectionWay() == DatabaseSelectionWay.RemoteDB)
                    {
                        var credentials = this.CredentialStorage.GetCredentials(this.SelectedRemoteInstanceInfo.Name);
                        this.CheckUserRoleMemberForDatabase(this.SelectedRemoteInstanceInfo, this.SelectedRemoteDatabaseInfo, credentials, "db_owner");
                        this.CheckDatabaseForSharepointContent(this.SelectedRemoteInstanceInfo, this.SelectedRemoteDatabaseInfo, credentials);
                        if (callback != null)
                        {
                            callback(Resources.GetFarmCallbackAttachingDatabaseText);
                        }
                        this.TheFarmWithDB = AgentServicesProvider.GetFarm(this.TheLogon, this.SelectedRemoteInstanceInfo, this.SelectedRemoteDatabaseInfo, credentials);
                    }
                    else if (this.GetDatabaseSelectionWay() == DatabaseSelectionWay.LiveFarm)
                    {
                        // Shares the agent's farm object. TryToDisposeFarmWithDB therefore skips
                        // disposing it, and TryToDisposeFarm remains its owner.
                        this.TheFarmWithDB = this.DefaultFarm;
                    }
                }
                else if (this.FindingWay == DatabaseFindingWay.ByDocumentContainer)
                {
                    // SQL credentials come from the backup instance and network credentials from
                    // the vault path. When no network credentials are stored, empty user and
                    // password strings are passed to the mounter.
                    var credentials = this.CredentialStorage.GetCredentials(this.SelectedBackupInstanceInfo.Name);
                    var netCredentials = this.CredentialStorage.GetNetworkCredentials(this.VaultPath);
                    var abrUser = "";
                    var abrPassword = "";
                    if (netCredentials != null)
                    {
                        abrUser = netCredentials.UserName;
                        abrPassword = netCredentials.Password;
                    }
                    var dbMounter = new SqlDatabaseMounter();
                    if (callback != null)
                    {
                        callback(Resources.GetFarmCallbackMountingDatabaseText);
                    }
                    // The mounter reports failure by leaving TheAbrMountedDatabase null. In that
                    // case the returned result, if any, only supplies the message for
                    // MountAbrDatabaseException.
                    var mountResult = dbMounter.Mount(this.TheSelectedBackup, this.SelectedBackupInstanceInfo.Name, credentials, out this.TheAbrMountedDatabase, abrUser, abrPassword);
                    if (this.TheAbrMountedDatabase != null)
                    {
                        try
                        {
                            try
                            {
                                // The mounted backup is switched to READ_WRITE before permissions
                                // are checked. Any failure is wrapped in
                                // ChangeDatabasePropertiesException, whose message names the
                                // database.
                                DatabasePropertiesSetter.SetDatabaseUpdateability(this.SelectedBackupInstanceInfo, credentials, this.TheAbrMountedDatabase.Database, DatabaseUpdateability.READ_WRITE);
                            }
                            catch (Exception e)
                            {
                                throw new ChangeDatabasePropertiesException(String.Format(Resources.ErrorTextCannotSetupSatabaseToReadWriteState, this.TheAbrMountedDatabase.Database.Name), e);
                            }
                            // sysadmin on the instance is enough on its own. Without it, db_owner
                            // on the mounted database is required, and a failure clears the
                            // instance credentials before rethrowing.
                            var hasSysadminPermissions = DatabaseChecker.CurrentUserHasEnoughPermissions(this.SelectedBackupInstanceInfo, credentials, "sysadmin");
                            if (!hasSysadminPermissions)
                            {
                                try
                                {
                                    this.CheckUserRoleMemberForDatabase(this.SelectedBackupInstanceInfo, this.TheAbrMountedDatabase.Database, credentials, "db_owner");
                                }
                                catch
                                {
                                    this.CredentialStorage.ClearCredentials(this.SelectedBackupInstanceInfo.Name);
                                    throw;
                                }
                            }
                            try
                            {
                                if (callback != null)
                                {
                                    callback(Resources.GetFarmCallbackAttachingDatabaseText);
                                }
                                this.TheFarmWithDB = AgentServicesProvider.GetFarm(this.TheLogon, this.SelectedBackupInstanceInfo, this.TheAbrMountedDatabase.Database, credentials);
                            }
                            catch (Exception e)
                            {
                                // Only the message of the GetFarm failure is carried into
                                // GetFarmException; the original exception is not attached.
                                throw new GetFarmException(e.Message);
                            }
                        }
                        catch
                        {
                            // Every failure after a successful mount unmounts the backup before
                            // rethrowing, so a failed attempt leaves TheAbrMountedDatabase null
                            // and no farm cached.
                            this.TryToUnmountAbrDatabase();
                            throw;
                        }
                    }
                    else
                    {
                        // The mount result can itself be null, in which case the exception gets a
                        // null message.
                        throw new MountAbrDatabaseException(mountResult == null ? null : mountResult.Message);
                    }
                }
            }

            return this.TheFarmWithDB;
        }

        /// <summary>
        /// Needs TheFarmWithDB to be set by ConnectToFarmWithDBEx first. It drains the search task
        /// in batches, each read waiting up to 10 seconds, and stops at the first empty batch.
        /// </summary>
        public List<SearchResult> Search(FarmObject farmObject, List<String> subject)
        {
            var searchTask = this.TheFarmWithDB.Search(farmObject, subject);
            var results = new List<SearchResult>();
            while (true)
            {
                var list = searchTask.ReadResults(Int32.MaxValue, TimeSpan.FromSeconds(10));
                if (list.Count == 0)
                {
                    break;
                }

                results.AddRange(list);
            }
            return results;
        }

        public Farm GetFarmWithDB()
        {
            return this.TheFarmWithDB;
        }

        public void SetDatabaseSelectionWay(DatabaseSelectionWay way)
        {
            this.TheDatabaseSelectionWay = way;
        }

        public DatabaseSelectionWay GetDatabaseSelectionWay()
        {
            return this.TheDatabaseSelectionWay;
        }

        /// <summary>
        /// Each step checks its own field and nulls it, so calling Dispose again, or before any
        /// connection was made, does no further work.
        /// </summary>
        public void Dispose()
        {
            this.TryToDisposeFarmWithDB();
            this.TryToUnmountFilesDB();
            this.TryToUnmountAbrDatabase();
            this.TryToDisposeFarm();
        }

        /// <summary>
        /// Asks the vault for SQL backups of OriginalFarmObjectInfo.Database on the given host and
        /// instance. Null credentials become empty user and password strings. Exceptions pass
        /// through ThrowKnownExceptions, and an error returned by the browser is thrown afterwards
        /// by ErrorChecker.
        /// </summary>
        public List<CatalogNodeBackup> GetBackupsByOrigin(string hostName, string instanceName, DataExtractor.Models.NetworkCredential credentials)
        {
            List<CatalogNodeBackup> list = null;
            var backupBrowser = new CatalogBackupBrowser(this.VaultPath);
            AcrocmdError error = null;
            try
            {
                System.Net.IPAddress ipAddress;
                // When hostName parses as an IP address, it is replaced by the DNS host name
                // resolved for OriginalFarmObjectInfo.Server.
                if (System.Net.IPAddress.TryParse(hostName, out ipAddress))
                {
                    var hostEntry = System.Net.Dns.GetHostEntry(this.OriginalFarmObjectInfo.Server);
                    if (hostEntry == null)
                    {
                        throw new ApplicationException("Cannot receive the full domain server name of the content database instance.");
                    }

                    hostName = hostEntry.HostName;
                }
                var user = "";
                var password = "";
                if(credentials != null)
                {
                    user = credentials.UserName;
                    password = credentials.Password;
                }
                error = backupBrowser.GetSqlBackups(hostName, instanceName, this.OriginalFarmObjectInfo.Database, out list, user, password);
            }
            catch (Exception e)
            {
                this.ThrowKnownExceptions(e);
            }
            Zenbevel.CommandLine.ErrorChecker.ThrowIfAcrocmdError(error);
            return list;
        }

        /// <summary>
        /// Returns the children of the agent farm's browser root. The browser is disposed before
        /// returning, and an exception never reaches the return because ThrowKnownExceptions always
        /// throws.
        /// </summary>
        public FarmObjectCollection GetDocumentContainerRootFarmObjects()
        {
            FarmObjectCollection roots = null;
            try
            {
                using (var browser = this.DefaultFarm.GetBrowser())
                {
                    var parent = browser.GetRoot();
                    roots = browser.GetChildren(parent);
                }
            }
            catch (Exception e)
            {
                ThrowKnownExceptions(e);
            }
            return roots;
        }

        public FarmObjectCollection GetFarmObjectChildren(Farm farm, FarmObject farmObject)
        {
            FarmObjectCollection children = null;
            try
            {
                using (var browser = farm.GetBrowser())
                {
                    children = browser.GetChildren(farmObject);
                }
            }
            catch (Exception e)
            {
                ThrowKnownExceptions(e);
            }
            return children;
        }

        /// <summary>
        /// Always throws. Messages containing this code become AccessDeniedException, and anything
        /// else is rethrown, so callers' code after their catch only runs on success.
        /// </summary>
        public void ThrowKnownExceptions(Exception e)
        {
            if (e.Message.IndexOf("0x80070005") != -1)
            {
                throw new AccessDeniedException(null);
            }
            else
            {
                throw e;
            }
        }

        /// <summary>
        /// A local path is shared temporarily to the account that reaches it (the given
        /// credentials' account, else the current user) so the agent can reach it through a
        /// share. The finally block removes that share whenever a shared path was substituted,
        /// whether or not the check succeeded.
        /// </summary>
        public bool CheckAgentFolderCredentials(string path, DataExtractor.Models.NetworkCredential credentials)
        {
            new WcfEndpoint(this.AgentUri, this.AgentCredential);
            using (var checker = AgentServicesProvider.GetPermissionChecker(this.TheLogon))
            {
                var domain = "";
                var username = "";
                var password = "";
                Tuple<string, string> domainAndUserName;
                if (credentials != null)
                {
                    // The user name is split into domain and user. With null credentials, domain,
                    // user and password all stay empty, while the share is granted to the current
                    // Windows user.
                    domainAndUserName = DataExtractor.Models.Tools.ParseUserPathIntoDomainAndUserName(credentials.UserName);
                    domain = domainAndUserName.Item1;
                    username = domainAndUserName.Item2;
                    password = credentials.Password;
                }
                String localPath = path;
                try
                {
                    if (!FolderChecker.IsNetworkPath(path))
                    {
                        localPath = ShareFolderUtility.ShareFolder(localPath, "ZenbevelShare",
                            credentials != null ? domain : Environment.UserDomainName, credentials != null ? username : Environment.UserName);
                    }

                    var tmpCred = new NetCredentials();
                    tmpCred.Domain = domain;
                    tmpCred.User = username;
                    tmpCred.Password = password;
                    // The agent checks write access on the possibly shared path. The finally block
                    // runs after this result has been computed.
                    return checker.CheckFolderWriteAccessibility(localPath, tmpCred);
                }
                finally
                {
                    if (localPath != path)
                    {
                        ShareFolderUtility.UnshareFolder(path);
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the previous database farm, agent farm and logon before storing the new ones,
        /// so replacing the agent never leaves the old connection open or cached.
        /// </summary>
        public void SetPageSpecifyAgentAddressData(AgentLogon logon, Farm farm, FarmVersion farmVersion, System.Net.NetworkCredential credential, Uri uri)
        {
            this.TryToDisposeFarmWithDB();
            this.TryToDisposeFarm();
            this.TheLogon = logon;
            this.TheFarm = farm;
            this.TheFarmVersion = farmVersion;
            this.TheAgentCredential = credential;
            this.TheAgentUri = uri;
        }

        public System.Net.NetworkCredential AgentCredential
        {
            get { return this.TheAgentCredential; }
        }

        public Uri AgentUri
        {
            get { return this.TheAgentUri; }
        }

        public Farm DefaultFarm
        {
            get { return this.TheFarm; }
        }

        /// <summary>
        /// An empty or null Domain is passed as null; otherwise the domain goes through unchanged.
        /// </summary>
        public Zenbevel.MsSql.Credentials AgentSqlCredentials
        {
            get
            {
                if (string.IsNullOrEmpty(this.TheAgentCredential.Domain))
                    return Zenbevel.MsSql.CredentialsFactory.CreateWindowsCredentials(null, this.TheAgentCredential.UserName, this.TheAgentCredential.Password);
                return Zenbevel.MsSql.CredentialsFactory.CreateWindowsCredentials(this.TheAgentCredential.Domain, this.TheAgentCredential.UserName, this.TheAgentCredential.Password);
            }
        }

        public FarmVersion FarmVersion
        {
            get { return this.TheFarmVersion; }
        }

        public void SetPageSpecifyDataExtractionWayData(DataExtractionWay extractionWay)
        {
            this.TheDataExtractionWay = extractionWay;
        }

        public DataExtractionWay ExtractionWay
        {
            get { return this.TheDataExtractionWay; }
        }

        public void SetPageSelectDataToRecoverData(List<ObjectToExtract> objectsToExtract)
        {
            this.TheObjectsToExtract = objectsToExtract;
        }

        public List<ObjectToExtract> ObjectsToExtract
        {
            get { return this.TheObjectsToExtract; }
        }

        public void SetPageSelectBackupData(CatalogNodeBackup backup)
        {
            this.TheSelectedBackup = backup;
        }

        public CatalogNodeBackup SelectedBackup
        {
            get { return this.TheSelectedBackup; }
        }

        /// <summary>
        /// If either argument is null, the previous selection and the cached farm are left as they
        /// were. Otherwise the cached farm is dropped, because it was built for the old database.
        /// </summary>
        public void SetPageSelectLocalDatabaseData(DatabaseInfo databaseInfo, InstanceInfo instanceInfo)
        {
            if (databaseInfo == null || instanceInfo == null)
            {
                return;
            }
            this.TheSelectedLocalDatabaseInfo = databaseInfo;
            this.TheSelectedLocalInstanceInfo = instanceInfo;
            this.TryToDisposeFarmWithDB();
        }

        public DatabaseInfo SelectedLocalDatabaseInfo
        {
            get { return this.TheSelectedLocalDatabaseInfo; }
        }

        public InstanceInfo SelectedLocalInstanceInfo
        {
            get { return this.TheSelectedLocalInstanceInfo; }
        }

        /// <summary>
        /// Unmounts previously attached files first, which reads the old SelectedFilesInstanceInfo.
        /// That is why it must run before the instance is replaced.
        /// </summary>
        public void SetPageSelectFilesDatabaseData(List<string> databaseFiles, InstanceInfo instanceInfo)
        {
            this.TryToUnmountFilesDB();
            this.TheDatabaseFiles = databaseFiles;
            this.TheSelectedFilesInstanceInfo = instanceInfo;
        }

        public List<string> DatabaseFiles
        {
            get { return this.TheDatabaseFiles; }
        }

        public InstanceInfo SelectedFilesInstanceInfo
        {
            get { return this.TheSelectedFilesInstanceInfo; }
        }

        /// <summary>
        /// Stores the finding way, the original location used later by GetBackupsByOrigin, and the
        /// tip object. It does not drop the cached farm.
        /// </summary>
        public void SetPageSelectDocumentContainerData(DatabaseFindingWay way, FarmObjectLocation info, FarmObject farmObject)
        {
            this.TheDatabaseFindingWay = way;
            this.TheOriginalFarmObjectInfo = info;
            this.SetDocumentToRecoverTip(farmObject);
        }

        public DatabaseFindingWay FindingWay
        {
            get { return this.TheDatabaseFindingWay; }
        }

        public FarmObjectLocation OriginalFarmObjectInfo
        {
            get { return this.TheOriginalFarmObjectInfo; }
        }

        public void SetPageSpecifyVaultData(string path)
        {
            this.TheVaultPath = path;
        }

        public string VaultPath
        {
            get { return this.TheVaultPath; }
        }

        /// <summary>
        /// The mounted backup is unmounted before the instance it was mounted on is replaced.
        /// </summary>
        public void SetPageSelectInstanceData(InstanceInfo instanceInfo)
        {
            this.TryToUnmountAbrDatabase();
            this.TheSelectedBackupInstanceInfo = instanceInfo;
        }

        public InstanceInfo SelectedBackupInstanceInfo
        {
            get { return this.TheSelectedBackupInstanceInfo; }
        }

        /// <summary>
        /// The instance address goes through the same parser used for user names: Item1 becomes
        /// Server and Item2 becomes Name. The cached farm is then dropped.
        /// </summary>
        public void SetPageSelectedRemoteDatabaseData(string instanceAddress, DatabaseInfo databaseInfo)
        {
            this.TheSelectedRemoteDatabaseInfo = databaseInfo;
            this.TheSelectedRemoteInstanceInfo = new InstanceInfo();
            Tuple<string, string> serverAndInstance = DataExtractor.Models.Tools.ParseUserPathIntoDomainAndUserName(instanceAddress);
            this.TheSelectedRemoteInstanceInfo.Server = serverAndInstance.Item1;
            this.TheSelectedRemoteInstanceInfo.Name = serverAndInstance.Item2;
            this.TryToDisposeFarmWithDB();
        }

        public InstanceInfo SelectedRemoteInstanceInfo
        {
            get { return this.TheSelectedRemoteInstanceInfo; }
        }

        public DatabaseInfo SelectedRemoteDatabaseInfo
        {
            get { return this.TheSelectedRemoteDatabaseInfo; }
        }

        public void SetPageSelectTargetFolder(string targetFolder)
        {
            this.TheTargetFolder = targetFolder;
        }

        /// <summary>
        /// For ToLiveSite this returns null even when a folder was stored; the stored value is kept
        /// and returns again if the extraction way changes.
        /// </summary>
        public string TargetFolder
        {
            get
            {
                if(this.TheDataExtractionWay == DataExtractionWay.ToLiveSite)
                {
                    return null;
                }
                return this.TheTargetFolder;
            }
        }

        public void SetPageSelectLiveFarm(FarmObject farmObject)
        {
            this.TheTargetFarmObject = farmObject;
        }

        public FarmObject TargetFarmObject
        {
            get { return this.TheTargetFarmObject; }
        }

        public void SetDocumentToRecoverTip(FarmObject farmObject)
        {
            this.TheDocumentToRecoverTip = farmObject;
        }

        public FarmObject DocumentToRecoverTip
        {
            get { return this.TheDocumentToRecoverTip; }
        }

        /// <summary>
        /// The farm is disposed before the logon. Each field is nulled, and disposal errors are
        /// swallowed, so repeated calls are harmless.
        /// </summary>
        private void TryToDisposeFarm()
        {
            if (this.TheFarm != null)
            {
                this.DisposeSilently(this.TheFarm);
                this.TheFarm = null;
            }
            if (this.TheLogon != null)
            {
                this.DisposeSilently(this.TheLogon);
                this.TheLogon = null;
            }
        }

        /// <summary>
        /// Clearing ObjectsToExtract empties the very list passed to
        /// SetPageSelectDataToRecoverData, so every holder of that reference sees it empty.
        /// </summary>
        private void TryToDisposeFarmWithDB()
        {
            if (this.TheFarmWithDB != null)
            {
                // Skips disposal when the database farm is the agent farm (the LiveFarm case);
                // TryToDisposeFarm disposes that one.
                if (this.TheFarmWithDB != this.TheFarm)
                {
                    this.DisposeSilently(this.TheFarmWithDB);
                }
                this.TheFarmWithDB = null;
                // Null until objects to extract have been chosen.
                if (this.TheObjectsToExtract != null)
                {
                    this.TheObjectsToExtract.Clear();
                }
            }
        }

        /// <summary>
        /// Every exception thrown by Dispose is ignored.
        /// </summary>
        private void DisposeSilently(IDisposable disposable)
        {
            try
            {
                disposable.Dispose();
            }
            catch
            {
                //just skip it
            }
        }

        /// <summary>
        /// Drops the cached farm first, since it may have been built on these files. If Unmount
        /// throws, the field stays set and the exception propagates.
        /// </summary>
        private void TryToUnmountFilesDB()
        {
            this.TryToDisposeFarmWithDB();
            if (this.TheMountedFilesDatabaseInfo != null)
            {
                var credentials = this.CredentialStorage.GetCredentials(this.SelectedFilesInstanceInfo.Name);
                var connectionString = new ConnectionStringBuilder(this.TheSelectedFilesInstanceInfo);
                connectionString.SetCredentials(credentials);
                DatabaseMounter.Unmount(connectionString, this.TheMountedFilesDatabaseInfo);
                this.TheMountedFilesDatabaseInfo = null;
            }
        }

        /// <summary>
        /// Same order as the files case. If Umount throws, TheAbrMountedDatabase stays set and the
        /// exception propagates.
        /// </summary>
        private void TryToUnmountAbrDatabase()
        {
            this.TryToDisposeFarmWithDB();
            if (this.TheAbrMountedDatabase != null)
            {
                var dbMounter = new SqlDatabaseMounter();
                dbMounter.Umount(this.TheAbrMountedDatabase);
                this.TheAbrMountedDatabase = null;
            }
        }

        private void CheckInstanceForEnoughPermissions(InstanceInfo instance, Credentials credentials)
        {
            if (!DatabaseChecker.CurrentUserHasEnoughPermissions(instance, credentials, "sysadmin"))
            {
                throw new UserMustHaveRoleException("sysadmin");
            }
        }

        private void CheckDatabaseForSharepointContent(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
        {
            if (!DatabaseChecker.CheckForSharepointContent(instance, database, credentials))
            {
                throw new CheckDatabaseForSharepointContentException();
            }
        }

        /// <summary>
        /// Any failure of the role check, including a missing role, is rethrown as
        /// UserHaveNotAccessRightsToDatabaseException with the database name, user and role, and
        /// the original exception as inner.
        /// </summary>
        public void CheckUserRoleMemberForDatabase(InstanceInfo instance, DatabaseInfo database, Credentials credentials, string role)
        {
            try
            {
                DatabaseChecker.CheckUserRoleMember(instance, credentials, database, role);
            }
            catch (Exception e)
            {
                throw new UserHaveNotAccessRightsToDatabaseException(database.Name, credentials.GetUser(), role, e);
            }
        }

        /// <summary>
        /// A missing key leaves all defaults. VmProtectSN equal to the string "true" forces
        /// ByKnownDatabase. For the other two values only their presence matters, whatever their
        /// content.
        /// </summary>
        private void ReadRegistryParameters()
        {
            const string REG_KEY = @"SOFTWARE\Zenbevel\ASPDE\Global";
            const string VM_KEY_NAME = @"VmProtectSN";
            const string ISUE_REPORT_KEY_NAME = @"EnableIssueReport";
            const string SEARCH_IN_AD_KEY_NAME = @"DisableSearchInAD";

            RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY);
            if (key != null)
            {
                var vmRegExist = key.GetValue(VM_KEY_NAME);
                if (vmRegExist != null)
                {
                    if ((string)vmRegExist == "true")
                    {
                        IsABRWayEnabledFlag = false;
                        TheDatabaseFindingWay = DatabaseFindingWay.ByKnownDatabase;
                    }
                }
                var issReportKeyVal = key.GetValue(ISUE_REPORT_KEY_NAME);
                if (issReportKeyVal != null)
                {
                    this.IsIssueReportEnabledFlag = true;
                }
                var serarhInADKeyVal = key.GetValue(SEARCH_IN_AD_KEY_NAME);
                if (serarhInADKeyVal != null)
                {
                    this.IsSearchInADEnabledFlag = false;
                }
            }
        }
    }
}
