/*
 * Provides one shared SPFarm for the process, created on first use. The Local getter uses a
 * volatile field and a lock to run OpenLocalFarm at most once per successful open. OpenLocalFarm
 * first reads a configuration database connection string from the registry. If that lookup throws,
 * it falls back to SPFarm.Local; otherwise it opens the farm with SPFarm.Open. Both paths turn a
 * null farm into FailedToInitializeLocalFarm.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Serialization;

using Zenbevel.Exceptions;
using Zenbevel.Exceptions.Agent;
using Zenbevel.MsSql;
using Zenbevel.Sharepoint.ContentDatabaseInternal;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Provides an access to Sharepoint farm.
    /// </summary>
    public static class Farm
    {
        /// <summary>
        /// Gets local Sharepoint Farm instance.
        /// </summary>
        public static SPFarm Local
        {
            get
            {
                // The unlocked check skips the lock once the farm is open. The second check inside
                // the lock stops two threads that both saw null from opening the farm twice. If
                // opening throws, the field stays null and the next call tries again.
                if (LocalInstance == null)
                {
                    lock (Mutex)
                    {
                        if (LocalInstance == null)
                        {
                            LocalInstance = OpenLocalFarm();
                        }
                    }
                }

                return LocalInstance;
            }
        }

        /// <summary>
        /// Opens local farm.
        /// </summary>
        private static SPFarm OpenLocalFarm()
        {
            string connectionString;

            try
            {
                // Any failure here, including the registry having no matching entry, switches to
                // the simple path instead of failing.
                connectionString = GetDefaultConnectionString();
            }
            catch (Exception)
            {
                //  Ignore exception and open local farm simplily.
                return OpenLocalFarmSimply();
            }

            return OpenLocalFarmVerbosely(connectionString);
        }

        /// <summary>
        /// Opens local farm simply.
        /// </summary>
        /// <returns>Local farm.</returns>
        private static SPFarm OpenLocalFarmSimply()
        {
            var farm = SPFarm.Local;
            if (farm == null)
            {
                throw new FailedToInitializeLocalFarm();
            }

            return farm;
        }

        /// <summary>
        /// Opens local farm verbosely.
        /// </summary>
        /// <param name="connectionString">Connection string to configuration database.</param>
        /// <returns>Local farm.</returns>
        private static SPFarm OpenLocalFarmVerbosely(string connectionString)
        {
            SPFarm farm;

            try
            {
                farm = SPFarm.Open(connectionString);
            }
            catch (Exception exception)
            {
                // The open failure is kept as the inner exception. Unlike a failed lookup, no
                // fallback is tried here.
                throw new FailedToInitializeLocalFarm(exception);
            }

            if (farm == null)
            {
                throw new FailedToInitializeLocalFarm();
            }

            return farm;
        }

        /// <summary>
        /// Gets default connection string to configuration database.
        /// </summary>
        /// <returns>Connection string to configuration database.</returns>
        private static string GetDefaultConnectionString()
        {
            using (var sharedToolsRegKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions"))
            if (sharedToolsRegKey != null)
            {
                // Only subkey names made of two dot-separated digit groups match: "14.0" matches,
                // while "14.0.1" or "Setup" do not.
                var regExp = new Regex(@"^\d+\.\d+$");

                // Subkeys are checked in the order GetSubKeyNames returns them, and the first one
                // with a non-null dsn value wins.
                foreach (var subKeyName in sharedToolsRegKey.GetSubKeyNames())
                {
                    if (regExp.Matches(subKeyName).Count == 1)
                    {
                        using (var configDbRegKey = sharedToolsRegKey.OpenSubKey(subKeyName + @"\Secure\ConfigDB"))
                        if (configDbRegKey != null)
                        {
                            var regValue = configDbRegKey.GetValue("dsn");
                            if (regValue != null)
                            {
                                return regValue.ToString();
                            }
                        }
                    }
                }
            }

            // Reached when the key is missing or no matching subkey has a dsn value; OpenLocalFarm
            // catches this and falls back.
            throw new CannotFindDefaultConnectionStringInTheRegistry();
        }

        /// <summary>
        /// Synchroniziation object.
        /// </summary>
        private static object Mutex = new object();

        /// <summary>
        /// Local Sharepoint Farm instance.
        /// </summary>
        private static volatile SPFarm LocalInstance = null;
    }
}
