/*
 * Lists the direct children of one farm object and passes each child to an SPFarmItemFactory,
 * which turns it into a FarmItem for the consumer given to the constructor. Each child's URI is
 * made by appending the child's value to the parent's URI. Each Visit overload covers one level:
 * farm to web services, web service to web applications, application or content database to site
 * collections, site to webs, web to lists or libraries, list or folder to items, item to
 * attachments, and library item to versions. Nothing here visits deeper than one level, so a full
 * walk depends on the caller visiting each child again. Sites and webs opened during enumeration
 * are kept and released only in Dispose, so the reported objects stay usable until then.
 */
using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint
{
	sealed class SPFarmItemChildrenFactory : SPFarmVisitor, IDisposable
	{
		SPFarmItemFactory ItemFactory;

		/// <summary>
		/// Site collections opened while enumerating applications or content databases are held
		/// here until Dispose instead of being closed inside the loops.
		/// </summary>
		List<SPSite> SitesToDispose = new List<SPSite>();
		/// <summary>
		/// Webs opened from AllWebs are held here and released before their sites in Dispose.
		/// </summary>
		List<SPWeb> WebsToDispose = new List<SPWeb>();

		public SPFarmItemChildrenFactory(SPFarmVisitorAction itemConsumer)
		{
			ItemFactory = new SPFarmItemFactory(itemConsumer);
		}

		
		public void Visit(SPFarm farm, FarmItemUri uri)
		{
			foreach (var service in farm.Services)
			{
				// Only web services are reported; every other kind of farm service is skipped.
				if (service is SPWebService)
				{
					var webService = service as SPWebService;
					FarmItemUri serviceUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(webService));
					ItemFactory.Visit(webService, serviceUri);
				}
			}
		}

		public void Visit(SPWebService webService, FarmItemUri uri)
		{
			foreach (var application in webService.WebApplications)
			{
				var applicationUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(application));
				ItemFactory.Visit(application, applicationUri);
			}
		}

		public void Visit(SPWebApplication webApplication, FarmItemUri uri)
		{
			foreach (SPSite site in webApplication.Sites)
			{
				SitesToDispose.Add(site);
				var siteUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(site));
				ItemFactory.Visit(site, siteUri);
			}
		}

		public void Visit(SPContentDatabase contentDatabase, FarmItemUri uri)
		{
			foreach (SPSite site in contentDatabase.Sites)
			{
				SitesToDispose.Add(site);
				var siteUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(site));
				ItemFactory.Visit(site, siteUri);
			}
		}

		public void Visit(SPSite site, FarmItemUri uri)
		{
			foreach (SPWeb web in site.AllWebs)
			{
				WebsToDispose.Add(web);
				var webUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(web));
				ItemFactory.Visit(web, webUri);
			}
		}

		public void Visit(SPWeb web, FarmItemUri uri)
		{
			foreach (SPList list in web.Lists)
			{
				// Document libraries go to the library overload, so they are reported with the
				// library item type and later walked folder by folder; other lists use the plain
				// list overload.
				if (list is SPDocumentLibrary)
				{
					var documentLibrary = list as SPDocumentLibrary;
					var documentLibraryUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(documentLibrary));
					ItemFactory.Visit(documentLibrary, documentLibraryUri);
				}
				else
				{
					var listUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(list));
					ItemFactory.Visit(list, listUri);
				}
			}
		}

		public void Visit(SPList list, FarmItemUri uri)
		{
			var q = new SPQuery();
			// Items are read in pages of 1000. Each page's position is fed into the next query,
			// and a null position ends the loop, so 2500 items take three queries returning 1000,
			// 1000 and 500 rows.
			q.RowLimit = 1000;
			SPListItemCollection subItems = null;
			do
			{
				subItems = list.GetItems(q);
				foreach (SPListItem subItem in subItems)
				{
					var subItemUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(subItem));
					ItemFactory.Visit(subItem, subItemUri);
				}
				q.ListItemCollectionPosition = subItems.ListItemCollectionPosition;
			}
			while (q.ListItemCollectionPosition != null);
		}

		public void Visit(SPListItem listItem, FarmItemUri uri)
		{
			// A folder item lists its contents through a query scoped to that folder, paged the
			// same way as a list; attachments of any item, folder or not, are reported afterwards.
			if (listItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
			{
				var q = new SPQuery();
				q.Folder = listItem.Folder;
				q.RowLimit = 1000;
				SPListItemCollection subItems = null;
				do
				{
					subItems = listItem.ParentList.GetItems(q);
					foreach (SPListItem subItem in subItems)
					{
						var subItemUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(subItem));
						ItemFactory.Visit(subItem, subItemUri);
					}
					q.ListItemCollectionPosition = subItems.ListItemCollectionPosition;
				}
				while (q.ListItemCollectionPosition != null);
			}

			foreach (string attachmentFileName in listItem.Attachments)
			{
				var attachment = new SPAttachement(attachmentFileName, listItem);
				var attachmentUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(attachment));
				ItemFactory.Visit(attachment, attachmentUri);
			}
		}

		public void Visit(SPAttachement attachement, FarmItemUri uri)
		{
			// Attachments have no child
		}

		public void Visit(SPDocumentLibrary documentLibrary, FarmItemUri uri)
		{
			ProcessDocumentLibraryFolder(documentLibrary.RootFolder, documentLibrary, uri);
		}

		public void Visit(SPDocumentLibraryFolder folderItem, FarmItemUri uri)
		{
			ProcessDocumentLibraryFolder(folderItem.Value.Folder, folderItem.Value.ParentList, uri);
		}

		/// <summary>
		/// Shared by the library and folder overloads: it queries the given list, limited to one
		/// folder's contents, in pages of 1000.
		/// </summary>
		void ProcessDocumentLibraryFolder(SPFolder folder, SPList documentLibraryList, FarmItemUri uri)
		{
			var q = new SPQuery();
			q.RowLimit = 1000;
			q.Folder = folder;
			SPListItemCollection subItems = null;
			do
			{
				subItems = documentLibraryList.GetItems(q);
				foreach (SPListItem subItem in subItems)
				{
					// Folders are wrapped so they come back through the folder overload; every
					// other entry becomes a library item whose children are its versions.
					if (subItem.FileSystemObjectType == SPFileSystemObjectType.Folder)
					{
						var libraryFolder = new SPDocumentLibraryFolder(subItem);
						var libraryFolderUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(libraryFolder));
						ItemFactory.Visit(libraryFolder, libraryFolderUri);
					}
					else
					{
						var libraryItem = new SPDocumentLibraryItem(subItem);
						var libraryItemUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(libraryItem));
						ItemFactory.Visit(libraryItem, libraryItemUri);
					}
				}
				q.ListItemCollectionPosition = subItems.ListItemCollectionPosition;
			}
			while (q.ListItemCollectionPosition != null);
		}

		public void Visit(SPDocumentLibraryItem documentLibraryItem, FarmItemUri uri)
		{
			foreach (SPListItemVersion version in documentLibraryItem.Value.Versions)
			{
				var versionItem = new SPDocumentLibraryItemVersion(version);
				var versionItemUri = FarmItemUriBuilder.CreateChildUri(uri, FarmItemUriBuilder.CreateUriValue(versionItem));
				ItemFactory.Visit(versionItem, versionItemUri);
			}
		}

		public void Visit(SPDocumentLibraryItemVersion item, FarmItemUri uri)
		{
			// No child here
		}


		public void Dispose()
		{
			// Webs are released before the sites that opened them. Both lists are cleared, so a
			// second Dispose does not release them again.
			ItemFactory.Dispose();

			foreach (var web in WebsToDispose)
			{
				web.Dispose();
			}
			WebsToDispose.Clear();

			foreach (var site in SitesToDispose)
			{
				site.Dispose();
			}
			SitesToDispose.Clear();
		}
	}
}
