/*
 * Opens a content database without adding it to any web application. The static
 * CreateUnattachedContentDatabase(SqlConnectionStringBuilder) method is found and called by
 * reflection, so this class works only where that overload exists. Nothing is cached: each
 * GetDatabase call builds the connection string and opens a new database object. Dispose has
 * nothing to release.
 */
using Zenbevel.Exceptions.Agent;
using Zenbevel.MsSql;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Upgrade;
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace Zenbevel.Sharepoint.ContentDatabaseInternal
{
	internal class UnattachedContentDatabase : SPContentDatabaseHolder, IDisposable
	{
		private ConnectionStringBuilder ConnectionStringBuilder;

		/// <summary>
		/// Checked by the factory before it picks this holder. It looks up the same signature that
		/// AttachAsUnattached calls.
		/// </summary>
		public static bool IsSupported()
		{
			Type[] types = new Type[]
			{
				typeof(SqlConnectionStringBuilder)
			};
			return typeof(SPContentDatabase).GetMethod("CreateUnattachedContentDatabase", types) != null;
		}

		public UnattachedContentDatabase(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
		{
			this.ConnectionStringBuilder = new ConnectionStringBuilder(instance);
			this.ConnectionStringBuilder.SetDatabase(database);
			this.ConnectionStringBuilder.SetCredentials(credentials);
		}

		public SPContentDatabase GetDatabase()
		{
			SPContentDatabase database = null;
			try
			{
				database = this.AttachAsUnattached(new SqlConnectionStringBuilder(this.ConnectionStringBuilder.Build()));
			}
			catch (TargetInvocationException ex)
			{
				// Reflection wraps anything the target method throws in a
				// TargetInvocationException. Upgrade failures are unwrapped into their own
				// exception type; all other failures are rethrown as they are.
				if (ex.InnerException is SPUpgradeException)
				{
					throw new CannotAttachDatabaseAsUnattachedUpgradeException(ex.InnerException.Message, ex);
				}
				throw;
			}
			// Null comes back when the method is missing or when its result is not an
			// SPContentDatabase.
			if (database == null)
			{
				throw new ApplicationException("Cannot attach database to farm as 'unattached'.");
			}
			return database;
		}

		private SPContentDatabase AttachAsUnattached(SqlConnectionStringBuilder connectionStringBuilder)
		{
			Type[] types = new Type[]
			{
				typeof(SqlConnectionStringBuilder)
			};
			MethodInfo method = typeof(SPContentDatabase).GetMethod("CreateUnattachedContentDatabase", types);
			if (method != null)
			{
				object[] parameters = new object[]
				{
					connectionStringBuilder
				};
				// The target is null because the method is static.
				return method.Invoke(null, parameters) as SPContentDatabase;
			}
			return null;
		}

		public void Dispose()
		{
		}
	}
}
