/*
 * Gives access to a content database by adding it to the local farm. The constructor turns the
 * instance, database and credentials into a connection string. The first call to GetDatabase finds
 * a web application with no site collections and adds the database to it. The result is cached in
 * Database, so later calls return the same object. Dispose removes the database from that web
 * application again, so it should be called once the database is no longer needed.
 */
using Zenbevel.Exceptions.Agent;
using Zenbevel.MsSql;
using Microsoft.SharePoint.Administration;
using System;
using System.Data.SqlClient;

namespace Zenbevel.Sharepoint.ContentDatabaseInternal
{
	internal class AttachedContentDatabase : SPContentDatabaseHolder, IDisposable
	{
		private ConnectionStringBuilder ConnectionStringBuilder;

		private SPWebApplication ContentDBWebApplication;

		private SPContentDatabase Database;

		public AttachedContentDatabase(InstanceInfo instance, DatabaseInfo database, Credentials credentials)
		{
			this.ConnectionStringBuilder = new ConnectionStringBuilder(instance);
			this.ConnectionStringBuilder.SetDatabase(database);
			this.ConnectionStringBuilder.SetCredentials(credentials);
		}

		public SPContentDatabase GetDatabase()
		{
			if (this.Database == null)
			{
				this.AttachDatabase(new SqlConnectionStringBuilder(this.ConnectionStringBuilder.Build()));
			}
			return this.Database;
		}

		private void AttachDatabase(SqlConnectionStringBuilder connectionStringBuilder)
		{
			this.ContentDBWebApplication = this.GetEmptyWebApplication();
			if (this.ContentDBWebApplication != null)
			{
				string server = connectionStringBuilder["Server"] as string;
				string databaseName = connectionStringBuilder["initial catalog"] as string;
				string userName = connectionStringBuilder["user id"] as string;
				string password = connectionStringBuilder["password"] as string;
				// These limits and the status value are passed to ContentDatabases.Add exactly as
				// they are.
				int warningSiteCount = 900;
				int maximumSiteCount = 1000;
				int databaseStatus = 1;
				try
				{
					this.Database = this.ContentDBWebApplication.ContentDatabases.Add(server, databaseName, userName, password, warningSiteCount, maximumSiteCount, databaseStatus);
				}
				catch (SqlException ex)
				{
					// For these two SQL error numbers the Add call is made once more; if the
					// second attempt fails, its exception propagates to the caller.
					if (ex.Number == 10054 || ex.Number == 233)
					{
						this.Database = this.ContentDBWebApplication.ContentDatabases.Add(server, databaseName, userName, password, warningSiteCount, maximumSiteCount, databaseStatus);
					}
					else
					{
						throw;
					}
				}
				return;
			}
			// Reached when the local farm has no web application without sites, so there is
			// nowhere to add the database.
			throw new CannotAttachDatabaseAsAttached();
		}

		private SPWebApplication GetEmptyWebApplication()
		{
			foreach (SPWebService webService in new SPWebServiceCollection(Farm.Local))
			{
				foreach (SPWebApplication webApplication in webService.WebApplications)
				{
					// A null Sites collection counts as empty, the same as a count of zero. The
					// first match across all web services wins.
					if (webApplication.Sites == null || webApplication.Sites.Count == 0)
					{
						return webApplication;
					}
				}
			}
			return null;
		}

		public void Dispose()
		{
			// Nothing is deleted unless an earlier GetDatabase call managed to add the database.
			if (this.ContentDBWebApplication != null && this.Database != null)
			{
				this.ContentDBWebApplication.ContentDatabases.Delete(this.Database.Id);
			}
		}
	}
}
