/*
 * Helpers for the wizard's models. They parse login names, build network credentials, pick display
 * names for farm objects and probe the local machine for SQL Server instances and command-line
 * tools. Three methods query a SQL instance in a retry loop: they read stored credentials, save
 * them back on success and, on failure, show the error and a credentials dialog through the UI
 * dispatcher until the query succeeds or the user cancels. NetAddConnection keeps a network
 * connection open until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Windows.Threading;

using Zenbevel.MsSql;
using DataExtractor.Dialogs;
using DataExtractor.MainWizard;
using Zenbevel.CommandLine;
using Zenbevel.Native;
using Zenbevel.Net;
using Zenbevel.Exceptions.Console;
using Zenbevel.Sharepoint.Client;
using DataExtractor.Properties;
using System.ServiceProcess;

namespace DataExtractor.Models
{
    public class Tools
    {
        public static Tuple<string, string> ParseUserPathIntoDomainAndUserName(string text)
        {
            int slashIndex = text.IndexOfAny(new[] {'\\', '/'});
            int indexOfAt = text.IndexOf('@');

            if (slashIndex != -1)
            {
                string domain = text.Substring(0, slashIndex);
                string userName = text.Substring(slashIndex + 1);
                return new Tuple<string, string>(domain, userName);
            }

            if(indexOfAt != -1)
            {
                string domain = text.Substring(indexOfAt + 1);
                string userName = text.Substring(0, indexOfAt);
                return new Tuple<string, string>(domain, userName);
            }

            return new Tuple<string, string>("", text);
        }

        public static System.Net.NetworkCredential MakeNetworkCredentials(string userName, string password)
        {
            Tuple<string, string> userLogin = ParseUserPathIntoDomainAndUserName(userName);

            // NetworkCredential takes user, password and domain in that order, so Item2 comes
            // before Item1.
            return new System.Net.NetworkCredential(userLogin.Item2, password, userLogin.Item1);
        }

        /// <summary>
        /// Returns "" for null. An unnamed Web or WebService gets its localized default name, and
        /// any other type keeps its name even when it is empty.
        /// </summary>
        public static string FormatFarmObjectName(FarmObject farmObject)
        {
            if (farmObject == null)
                return "";

            string result = farmObject.Name;

            if (farmObject.FarmObjectType == FarmObject.ObjectType.Web && string.IsNullOrEmpty(result))
                result = Resources.CommonDefaultSiteName;
            
            if (farmObject.FarmObjectType == FarmObject.ObjectType.WebService && string.IsNullOrEmpty(result))
                result = Resources.CommonDefaultWebServiceName;

            return result;
        }

        /// <summary>
        /// Any exception while enumerating local instances counts as not installed, and so does a
        /// null or empty collection.
        /// </summary>
        public static bool IsSqlServerInstalled()
        {
            InstanceInfoCollection installedInstances = null;
            try
            {
                installedInstances = InstanceInfoProvider.GetInstanceCollection(InstanceLocation.LocalMachine);
            }
            catch
            {
                return false;
            }

            return installedInstances != null && installedInstances.Count > 0;
        }

        /// <summary>
        /// Any exception from the probe is caught and reported as false.
        /// </summary>
        public static bool IsAbrSqlAgentInstalled()
        {
            try
            {
                return AcrocmdInfo.IsARSAddonInstalled();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Any exception from the probe is caught and reported as false.
        /// </summary>
        public static bool IsAbrCmdLineInstalled()
        {
            try
            {
                return AcrocmdInfo.IsInstalled();
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The dialog must be created on the dispatcher's thread, and Dispatcher.Invoke blocks the
        /// calling thread until the dialog closes. An anonymous method cannot capture ref
        /// parameters, so local copies carry the values in and are written back afterwards.
        /// </summary>
        private static void ShowCredentialsDialog(Dispatcher dispatcher, string instanceName, ref Credentials credentials, Credentials defaultWindowsCredentials, ref bool credentialsWindowIsCanceled)
        {
            var myCredentials = credentials;
            var myCredentialsWindowIsCanceled = credentialsWindowIsCanceled;

            dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                var credentialsWindow = new CredentialsWindow(instanceName, myCredentials);
                credentialsWindow.DisableWindowsAuthenticationUserChanging(defaultWindowsCredentials);

                // ShowDialog returns a nullable bool, and false or null both count as cancel; the
                // entered credentials are still read back below.
                if (credentialsWindow.ShowDialog() != true) 
                    myCredentialsWindowIsCanceled = true;

                myCredentials = credentialsWindow.GetCredentials();
            }));

            credentials = myCredentials;
            credentialsWindowIsCanceled = myCredentialsWindowIsCanceled;
        }

        /// <summary>
        /// Shows the exception through the controller on the dispatcher's thread and blocks the
        /// caller until that call returns.
        /// </summary>
        private static void ShowError(Dispatcher dispatcher, MainWizardController controller, Exception e)
        {
            dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate
            {
                controller.DisplayCriticalError(e);
            }));
        }

        /// <summary>
        /// If HostEntry recognizes the server name, it is returned without contacting the instance.
        /// Otherwise the method tries the stored credentials, saves them on success and shows the
        /// error on failure, then asks for new ones. On cancel it returns the unresolved Server
        /// value. With no stored credentials the dialog comes first.
        /// </summary>
        public static string GetServerName(Dispatcher dispatcher, MainWizardController controller, InstanceInfo instanceInfo, CredentialStorage credentialStorage, Credentials defaultWindowsCredentials)
        {
            if (HostEntry.IsRecognizedHostName(instanceInfo.Server))
                return instanceInfo.Server;

            Credentials credentials = credentialStorage.GetCredentials(instanceInfo.Name);
            // The only exits are success and cancel, so repeated bad credentials keep the loop
            // going.
            while (true)
            {
                if (credentials != null)
                {
                    try
                    {
                        string serverName = ServerNameProvider.GetServerName(instanceInfo, credentials);
                        credentialStorage.SetCredentials(instanceInfo.Name, credentials);

                        return serverName;
                    }
                    catch (Exception e)
                    {
                        ShowError(dispatcher, controller, e);
                    }
                }

                bool credentialsWindowIsCanceled = false;
                ShowCredentialsDialog(dispatcher, instanceInfo.Name, ref credentials, defaultWindowsCredentials, ref credentialsWindowIsCanceled);

                if (credentialsWindowIsCanceled)
                    return instanceInfo.Server;
            }
        }

        /// <summary>
        /// Runs the same loop as GetServerName, except that credentials are looked up under
        /// instanceInfo.Name but saved under the returned name, which may differ. On cancel it
        /// falls back to instanceInfo.Name.
        /// </summary>
        public static string GetInstanceName(Dispatcher dispatcher, MainWizardController controller, InstanceInfo instanceInfo, CredentialStorage credentialStorage, Credentials defaultWindowsCredentials)
        {
            Credentials credentials = credentialStorage.GetCredentials(instanceInfo.Name);
            while (true)
            {
                if (credentials != null)
                {
                    try
                    {
                        string instanceName = InstanceNameProvider.GetInstanceName(instanceInfo, credentials);
                        credentialStorage.SetCredentials(instanceName, credentials);

                        return instanceName;
                    }
                    catch (Exception e)
                    {
                        ShowError(dispatcher, controller, e);
                    }
                }

                bool credentialsWindowIsCanceled = false;
                ShowCredentialsDialog(dispatcher, instanceInfo.Name, ref credentials, defaultWindowsCredentials, ref credentialsWindowIsCanceled);

                if (credentialsWindowIsCanceled)
                    return instanceInfo.Name;
            }
        }

        /// <summary>
        /// Keeps only instances whose Windows service is running. Unlike the other probes,
        /// exceptions from enumerating instances or services are not caught here.
        /// </summary>
        public static InstanceInfoCollection GetOnlineInstances()
        {
            InstanceInfoCollection allInstances = InstanceInfoProvider.GetInstanceCollection(InstanceLocation.LocalMachine);

            var onlineInstances = new List<InstanceInfo>();

            // Get list of installed services
            var servicesList = ServiceController.GetServices();

            //Check each instance for SQL service status and add running instances to resulting list
            const string defaultInstanceName = "MSSQLSERVER";
            foreach(InstanceInfo instance in allInstances)
            {
                 // The default instance runs as service MSSQLSERVER and a named instance X as
                 // MSSQL$X, so SQLEXPRESS maps to MSSQL$SQLEXPRESS. An instance with no matching
                 // service is left out.
                 var service = instance.Name == defaultInstanceName ? 
                     Array.Find(servicesList, element => element.ServiceName == defaultInstanceName) : 
                     Array.Find(servicesList, element => element.ServiceName == string.Format("MSSQL${0}", instance.Name));
                 if (service != null && service.Status == ServiceControllerStatus.Running)
                     onlineInstances.Add(instance);
            }
            return new InstanceInfoCollection(onlineInstances);
        }

        /// <summary>
        /// Runs the same credential loop as GetServerName, but a cancel returns null, so callers
        /// must handle a null collection.
        /// </summary>
        public static DatabaseInfoCollection GetDatabaseInfo(Dispatcher dispatcher, MainWizardController controller, InstanceInfo instanceInfo, CredentialStorage credentialStorage, Credentials defaultWindowsCredentials)
        {
            Credentials credentials = credentialStorage.GetCredentials(instanceInfo.Name);
            while (true)
            {
                if (credentials != null)
                {
                    try
                    {
                        DatabaseInfoCollection databaseInfo = DatabaseInfoProvider.GetDatabaseInfoCollection(instanceInfo, credentials);
                        credentialStorage.SetCredentials(instanceInfo.Name, credentials);

                        return databaseInfo;
                    }
                    catch (Exception e)
                    {
                        ShowError(dispatcher, controller, e);
                    }
                }

                bool credentialsWindowIsCanceled = false;
                ShowCredentialsDialog(dispatcher, instanceInfo.Name, ref credentials, defaultWindowsCredentials, ref credentialsWindowIsCanceled);

                if (credentialsWindowIsCanceled)
                    return null;
            }
        }
    }

    /// <summary>
    /// Holds a network connection to a path for this object's lifetime; Dispose releases it, for
    /// example at the end of a using block.
    /// </summary>
    public class NetAddConnection : IDisposable
    {
        private readonly WNetAddConnection NetConnection;
        
        /// <summary>
        /// A null credentials argument throws before the try. Any failure while connecting is
        /// rethrown as AccessDeniedException(null) in place of the original exception.
        /// </summary>
        public NetAddConnection(string path, NetworkCredential credentials) 
        {
            var userLogin = Tools.ParseUserPathIntoDomainAndUserName(credentials.UserName);

            try
            {
                NetConnection = new WNetAddConnection(path, userLogin.Item1, userLogin.Item2, credentials.Password);
            }
            catch
            {
                throw new AccessDeniedException(null);
            }
        }

        /// <summary>
        /// NetConnection is set whenever construction succeeded, because a failed connect throws
        /// out of the constructor.
        /// </summary>
        public void Dispose()
        {
            NetConnection.Dispose();    
        }
    }
}
