/*
 * Turns each farm object into a FarmItem and passes it to the consumer given to the constructor.
 * The item records the object's name, type, URI, content database, server-relative URL, site
 * collection URL and whether it has children. Each Visit overload handles one object type and
 * makes no further visits, so walking into children is left to SPFarmItemChildrenFactory, which
 * calls in here for every child it finds. Child presence is decided without enumerating:
 * collection counts where the object model offers them, otherwise a query capped at one row. Sizes
 * are filled in only for attachments and document versions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint
{
	sealed class SPFarmItemFactory : SPFarmVisitor, IDisposable
	{
		SPFarmVisitorAction ItemConsumer;

		/// <summary>
		/// Describes the SQL database behind a content database as a server address, an instance
		/// name and a database name. A null or empty instance is stored as MSSQLSERVER, the name
		/// SQL Server gives its default instance, so every item carries a non-empty instance name.
		/// </summary>
		static FarmItem.ItemContentDatabase GetContentDatabaseInfo(SPContentDatabase contentDatabase)
		{
			FarmItem.ItemContentDatabase info = new FarmItem.ItemContentDatabase();
			info.Server = contentDatabase.ServiceInstance.Server.Address;
			info.Instance = contentDatabase.ServiceInstance.Instance;
			if (string.IsNullOrEmpty(info.Instance))
			{
				info.Instance = "MSSQLSERVER";
			}
			info.Database = contentDatabase.Name;
			return info;
		}

		public SPFarmItemFactory(SPFarmVisitorAction itemConsumer)
		{
			this.ItemConsumer = itemConsumer;
		}



		public void Visit(SPFarm farm, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(farm);
			item.ItemType = FarmItemType.Farm;
			item.Uri = uri;
			// The farm is marked as having children without any check.
			item.HasChildren = true;
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(farm);

			ItemConsumer.Process(item);
		}

		public void Visit(SPWebService webService, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(webService);
			item.ItemType = FarmItemType.WebService;
			item.Uri = uri;
			// A null or empty application collection both count as no children.
			item.HasChildren = (webService.WebApplications != null && webService.WebApplications.Count > 0) ? true : false;
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(webService);

			ItemConsumer.Process(item);
		}

		public void Visit(SPWebApplication application, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(application);
			item.ItemType = FarmItemType.WebApplication;
			item.Uri = uri;
			item.HasChildren = (application.Sites != null && application.Sites.Count > 0) ? true : false;
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(application);

			ItemConsumer.Process(item);
		}


		public void Visit(SPContentDatabase database, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(database);
			item.ItemType = FarmItemType.ContentDatabase;
			item.Uri = uri;
			item.HasChildren = (database.Sites != null && database.Sites.Count > 0) ? true : false;
			item.ItemDatabase = GetContentDatabaseInfo(database);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(database);

			ItemConsumer.Process(item);
		}

		public void Visit(SPSite site, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(site);
			item.ItemType = FarmItemType.Site;
			item.Uri = uri;
			// A site collection counts as having children whenever its root web exists; its webs
			// are not counted.
			item.HasChildren = (site.RootWeb != null) ? true : false;
			item.ItemDatabase = GetContentDatabaseInfo(site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(site);
			item.SiteCollectionUrl = site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPWeb web, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(web);
			item.ItemType = FarmItemType.Web;
			item.Uri = uri;
			item.HasChildren = (web.Lists != null && web.Lists.Count > 0) ? true : false;
			item.ItemDatabase = GetContentDatabaseInfo(web.Site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(web);
			item.SiteCollectionUrl = web.Site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPList list, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(list);
			item.ItemType = FarmItemType.List;
			item.Uri = uri;
			item.HasChildren = HasChildren(list);
			item.ItemDatabase = GetContentDatabaseInfo(list.ParentWeb.Site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(list);
			item.SiteCollectionUrl = list.ParentWeb.Site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPListItem listItem, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(listItem);
			item.ItemType = FarmItemType.ListItem;
			item.Uri = uri;
			item.HasChildren = false;
			// Items from lists without an Attachments field keep the flag false. Otherwise, any
			// attachment makes it true.
			if (listItem.Fields.ContainsField("Attachments"))
			{
				item.HasChildren = (listItem.Attachments == null || listItem.Attachments.Count == 0) ? false : true;
			}
			if (listItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
			{
				var q = new SPQuery();
				q.Folder = listItem.Folder;
				// A one-row query scoped to the folder is enough to tell whether it holds
				// anything. The result is ORed, so attachments found above still count.
				q.RowLimit = 1;
				var subItems = listItem.ParentList.GetItems(q);
				item.HasChildren = item.HasChildren || (subItems != null && subItems.Count > 0);
			}
			item.ItemDatabase = GetContentDatabaseInfo(listItem.ParentList.ParentWeb.Site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(listItem);
			item.SiteCollectionUrl = listItem.Web.Site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPAttachement attachment, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(attachment);
			item.ItemType = FarmItemType.ListItemAttachment;
			item.Uri = uri;
			item.HasChildren = false;
			item.ItemDatabase = GetContentDatabaseInfo(attachment.AttachementFile.ParentFolder.ParentWeb.Site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(attachment);
			item.Size = attachment.AttachementFile.Length;
			item.SiteCollectionUrl = attachment.AttachementListItem.Web.Site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPDocumentLibrary documentLibrary, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(documentLibrary);
			item.ItemType = FarmItemType.DocumentLibrary;
			item.Uri = uri;
			item.HasChildren = HasChildren(documentLibrary);
			item.ItemDatabase = GetContentDatabaseInfo(documentLibrary.ParentWeb.Site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(documentLibrary);
			item.SiteCollectionUrl = documentLibrary.ParentWeb.Site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPDocumentLibraryFolder documentLibraryFolder, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(documentLibraryFolder);
			item.ItemType = FarmItemType.DocumentLibraryFolder;
			item.Uri = uri;
			// Folder children are probed with a one-row query limited to that folder rather than
			// by counting its contents.
			var q = new SPQuery();
			q.Folder = documentLibraryFolder.Value.Folder;
			q.RowLimit = 1;
			var subItems = documentLibraryFolder.Value.ParentList.GetItems(q);
			item.HasChildren = (subItems != null && subItems.Count > 0) ? true : false;
			item.ItemDatabase = GetContentDatabaseInfo(documentLibraryFolder.Value.Web.Site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(documentLibraryFolder);
			item.SiteCollectionUrl = documentLibraryFolder.Value.Web.Site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPDocumentLibraryItem documentLibraryItem, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(documentLibraryItem);
			item.ItemType = FarmItemType.DocumentLibraryItem;
			item.Uri = uri;
			// Only whether the versions collection exists is checked, not how many versions it
			// holds.
			item.HasChildren = (documentLibraryItem.Value.Versions != null) ? true : false;
			item.ItemDatabase = GetContentDatabaseInfo(documentLibraryItem.Value.Web.Site.ContentDatabase);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(documentLibraryItem);
			item.SiteCollectionUrl = documentLibraryItem.Value.Web.Site.Url;

			ItemConsumer.Process(item);
		}

		public void Visit(SPDocumentLibraryItemVersion versionItem, FarmItemUri uri)
		{
			var item = new FarmItem();
			item.Name = SPObjectNameProvider.GetName(versionItem);
			item.ItemType = FarmItemType.DocumentLibraryItemVersion;
			item.Uri = uri;
			item.HasChildren = false;
			item.ItemDatabase = GetContentDatabaseInfo(versionItem.Version.ListItem.Web.Site.ContentDatabase);
			item.Size = GetItemSize(versionItem);
			item.ServerRelativeUrl = ServerRelativeUriBuilder.Build(versionItem);
			item.SiteCollectionUrl = versionItem.Version.ListItem.Web.Site.Url;

			ItemConsumer.Process(item);
		}

		/// <summary>
		/// Size of one stored document version. When the version ID equals the file's current UI
		/// version, the live file length is returned. Otherwise the file's version history is
		/// searched for that ID and its stored size is used. If no history entry has that ID, the
		/// result is 0.
		/// </summary>
		long GetItemSize(SPDocumentLibraryItemVersion item)
		{
			var file = item.Version.ListItem.File;
			if (file.UIVersion == item.Version.VersionId)
			{
				return file.Length;
			}

			var fileVersion = file.Versions.GetVersionFromID(item.Version.VersionId);
			if (fileVersion != null)
			{
				return fileVersion.Size;
			}

			return 0;
		}



		/// <summary>
		/// Reports whether a one-row query on the list returns anything. Any exception from the
		/// query is caught and read as no children, so a list that cannot be queried is still
		/// reported as an item.
		/// </summary>
		bool HasChildren(SPList list)
		{
			try
			{
				var q = new SPQuery();
				q.RowLimit = 1;
				var subItems = list.GetItems(q);
				return (subItems != null && subItems.Count > 0) ? true : false;
			}
			catch
			{
				return false;
			}
		}



		public void Dispose()
		{
		}
	}
}
