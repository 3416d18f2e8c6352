/*
 * Chooses how a content database is opened. The unattached holder is used when SPContentDatabase
 * offers CreateUnattachedContentDatabase; otherwise the holder that adds the database to an empty
 * web application is used.
 */
using Zenbevel.MsSql;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint.ContentDatabaseInternal
{
	internal static class SPContentDatabaseHolderFactory
	{
		public static SPContentDatabaseHolder CreateHolder(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
		{
			if (UnattachedContentDatabase.IsSupported())
			{
				return new UnattachedContentDatabase(instance, database, credentials);
			}
			return new AttachedContentDatabase(instance, database, credentials);
		}

		/// <summary>
		/// Maps an empty instance name to the default instance name.
		/// </summary>
		private static string GetInstanceName(SPDatabaseServiceInstance databaseServiceInstance)
		{
			if (string.IsNullOrEmpty(databaseServiceInstance.Instance))
			{
				return "MSSQLSERVER";
			}
			return databaseServiceInstance.Instance;
		}
	}
}
