/*
 * Keeps a process-wide table of open farms keyed by a fresh Guid, so callers hold only the id.
 * Opening a farm builds a farm-layer browser, wraps it in a LocalFarm and registers it. Every
 * access to the table takes the same lock.
 */
using System;
using System.Collections.Generic;
using Zenbevel.Sharepoint;
using Zenbevel.MsSql;

namespace Zenbevel.Sharepoint.Client
{
    using FarmBrowserFactory = Zenbevel.Sharepoint.FarmBrowserFactory;

    public static class LocalFarmManager
    {
        private static Dictionary<Guid, Farm> Farms = new Dictionary<Guid, Farm>();
        private static Object Locker = new Object();

        public static Guid OpenLocalFarm()
        {
            return Append(new LocalFarm(FarmBrowserFactory.CreateLocalFarmBrowser()));
        }

        public static Guid OpenFarmFromAttachedDatabase(
            InstanceInfo databaseInstance,
            DatabaseInfo databaseInfo,
            Credentials instanceCredentials)
        {
            return Append(new LocalFarm(FarmBrowserFactory.CreateContentDatabaseBrowser(databaseInstance, databaseInfo, instanceCredentials)));
        }

        /// <summary>
        /// An unknown or already closed id gives null.
        /// </summary>
        public static Farm GetFarm(Guid farmID)
        {
            lock (Locker)
            {
                if (Farms.ContainsKey(farmID))
                    return Farms[farmID];
            }

            return null;
        }

        /// <summary>
        /// Disposes the farm, and with it its browser, before removing the entry. An unknown id is
        /// ignored, so a second close of the same id does nothing.
        /// </summary>
        public static void CloseFarm(Guid farmID)
        {
            lock (Locker)
            {
                if (Farms.ContainsKey(farmID))
                {
                    Farms[farmID].Dispose();
                    Farms.Remove(farmID);
                }
            }
        }

        private static Guid Append(Farm farm)
        {
            lock (Locker)
            {
                Guid farmID = Guid.NewGuid();
                Farms[farmID] = farm;
                return farmID;
            }
        }
    }
}
