using Zenbevel.Exceptions.Agent;
using Zenbevel.MsSql;
using Zenbevel.Sharepoint.ContentDatabaseInternal;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// FarmBrowserImpl factory.
    /// </summary>
    /// <remarks>
    /// This class exists in order to eliminate direct coupling between FarmBrowserImpl
    /// and its consumers.
    /// </remarks>
    public static class FarmBrowserFactory
    {
        /// <summary>
        /// Creates farm browser on local farm with no credentials for content database.
        /// </summary>
        /// <returns>An instance of farm browser.</returns>
        public static FarmBrowser CreateLocalFarmBrowser()
        {
            // The administrator check opens the local farm, so a farm opening failure surfaces
            // here before any browser is created.
            if (!CurrentUserIsSharepointAdministrator())
            {
                throw new CannotOpenFarmCurrentUserIsNotSharepointAdministrator();
            }

            return new FarmBrowserImpl(Sharepoint.Farm.Local);
        }

        /// <summary>
        /// Creates farm browser from a content database.
        /// </summary>
        /// <param name="instance">SQL Server instance that holds the specified database.</param>
        /// <param name="database">Database to attach and browse.</param>
        /// <param name="credentials">Credentials used to access database.</param>
        /// <returns>An instance of farm browser.</returns>
        public static FarmBrowser CreateContentDatabaseBrowser(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
        {
            if (!CurrentUserIsSharepointAdministrator())
            {
                throw new CannotAttachDatabaseCurrentUserIsNotSharepointAdministrator();
            }

            // The state is checked before attaching so an unsuitable database is refused with a
            // specific exception rather than failing inside the holder.
            if (!IsDatabaseInProperState(instance, database, credentials))
            {
                throw new CannotAttachDatabaseItIsNotInOnlineOrReadOnlyState();
            }

            var databaseHolder = SPContentDatabaseHolderFactory.CreateHolder(instance, database, credentials);
            return new FarmBrowserImpl(databaseHolder);
        }

        /// <summary>
        /// Checks if current user is a sharepoint administrator.
        /// </summary>
        /// <returns>True if it is so and false otherwise.</returns>
        private static bool CurrentUserIsSharepointAdministrator()
        {
            return Farm.Local.CurrentUserIsAdministrator();
        }

        /// <summary>
        /// Check if database has proper state for attachign.
        /// </summary>
        /// <remarks>
        /// If store is ‘Online’ but marked ‘Read-only’, Sharepoint service does not let content database 
        /// access the store at all.
        /// </remarks>
        /// <param name="instance">SQL Server instance that holds the database.</param>
        /// <param name="database">Database to check.</param>
        /// <param name="credentials">Credentials used to access database.</param>
        /// <returns>True if database in in proper state and false otherwise.</returns>
        private static bool IsDatabaseInProperState(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
        {
            // The database must be both Online and Read_Write; an online database marked read only
            // is rejected.
            if (DatabasePropertiesProvider.GetDatabaseStatus(instance, database, credentials) != DatabaseStatus.ONLINE)
            {
                return false;
            }

            if (DatabasePropertiesProvider.GetDatabaseUpdateability(instance, database, credentials) != DatabaseUpdateability.READ_WRITE)
            {
                return false;
            }

            return true;
        }
    }
}
