/*
 * Browses a SharePoint farm as a tree of items. The starting point is either a live SPFarm or a
 * single content database supplied by a holder. Each query builds a visitor that writes into an
 * accumulator, such as an item factory, an export factory, a searcher or a detector. An
 * SPFarmItemResolver then walks from the starting object toward the requested uri, and the result
 * is read back from the accumulator. Most queries run inside RunWithElevatedPrivileges. When Farm
 * is set, it takes precedence over the database provider.
 */
using Zenbevel.Exceptions.Agent;
using Zenbevel.Sharepoint.ContentDatabaseInternal;
using Zenbevel.Sharepoint.Deployment;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.Collections.Generic;

namespace Zenbevel.Sharepoint
{
	internal class FarmBrowserImpl : FarmBrowser, IDisposable
	{
		/// <summary>
		/// Set only by the farm constructor. When it is non-null, every query starts here.
		/// </summary>
		private SPFarm Farm;

		/// <summary>
		/// Set only by the holder constructor. Each query in this mode calls GetDatabase again and
		/// relies on the holder to cache the database or open a new one.
		/// </summary>
		private SPContentDatabaseHolder DatabaseProvider;

		public FarmBrowserImpl(SPFarm farm)
		{
			this.Farm = farm;
		}

		public FarmBrowserImpl(SPContentDatabaseHolder databaseProvider)
		{
			this.DatabaseProvider = databaseProvider;
		}

		/// <summary>
		/// The fields of System.Version are copied one by one; MajorRevision and MinorRevision are
		/// the high and low 16 bits of Revision.
		/// </summary>
		public FarmVersion GetVersion()
		{
			Version farmVersion = this.GetSPFarmVersion();
			return new FarmVersion
			{
				Build = farmVersion.Build,
				Major = farmVersion.Major,
				MajorRevision = farmVersion.MajorRevision,
				Minor = farmVersion.Minor,
				MinorRevision = farmVersion.MinorRevision,
				Revision = farmVersion.Revision
			};
		}

		private Version GetSPFarmVersion()
		{
			if (this.Farm != null)
			{
				return this.Farm.BuildVersion;
			}
			return this.DatabaseProvider.GetDatabase().Farm.BuildVersion;
		}

		/// <summary>
		/// Returns null in farm mode, because no holder exists there.
		/// </summary>
		public SPContentDatabase GetSPContentDatabase()
		{
			if (this.DatabaseProvider != null)
			{
				return this.DatabaseProvider.GetDatabase();
			}
			return null;
		}

		/// <summary>
		/// Unlike the other queries, this one runs without RunWithElevatedPrivileges, so it uses
		/// the caller's identity.
		/// </summary>
		public FarmItem GetRoot()
		{
			ItemAccumulator itemAccumulator = new ItemAccumulator();
			SPFarmItemFactory itemFactory = new SPFarmItemFactory(itemAccumulator);
			if (this.Farm != null)
			{
				// A null parent makes this uri the root of the tree.
				FarmItemUri farmItemUri = FarmItemUriBuilder.CreateChildUri(null, FarmItemUriBuilder.CreateUriValue(this.Farm));
				itemFactory.Visit(this.Farm, farmItemUri);
			}
			else
			{
				SPContentDatabase contentDatabase = this.DatabaseProvider.GetDatabase();
				FarmItemUri farmItemUri = FarmItemUriBuilder.CreateChildUri(null, FarmItemUriBuilder.CreateUriValue(contentDatabase));
				itemFactory.Visit(contentDatabase, farmItemUri);
			}
			return itemAccumulator.Item;
		}

		public FarmItem GetItem(FarmItemUri sought)
		{
			return this.FindItem(sought);
		}

		public FarmItem GetParentItem(FarmItemUri child)
		{
			// The parent uri is derived from the child's uri alone, and the parent item is then
			// resolved again from the starting object.
			FarmItemUri parentUri = FarmItemUri.GetParentUri(child);
			return this.FindItem(parentUri);
		}

		public IEnumerable<FarmItem> GetChildren(FarmItemUri sought)
		{
			ItemChildrenAccumulator itemChildrenAccumulator = new ItemChildrenAccumulator();
			// The delegate captures the children factory; the factory is disposed only after
			// children were collected.
			using (SPFarmItemChildrenFactory childrenFactory = new SPFarmItemChildrenFactory(itemChildrenAccumulator))
			{
				// The resolver is disposed inside the delegate, before the accumulated children
				// are returned.
				SPSecurity.RunWithElevatedPrivileges(delegate
				{
					using (SPFarmItemResolver itemResolver = new SPFarmItemResolver(childrenFactory, sought))
					{
						if (this.Farm != null)
						{
							itemResolver.Visit(this.Farm, sought);
						}
						else
						{
							itemResolver.Visit(this.DatabaseProvider.GetDatabase(), sought);
						}
					}
				});
				return itemChildrenAccumulator.Children;
			}
		}

		/// <summary>
		/// Only the first export item is returned; an empty result throws.
		/// </summary>
		public ExportItem GetExportItem(FarmItem farmItem)
		{
			FarmItemCollection farmItemCollection = new FarmItemCollection();
			farmItemCollection.Add(farmItem);
			FarmExportItemCollection exportItems = this.GetExportItems(farmItemCollection);
			foreach (ExportItem exportItem in exportItems)
			{
				return exportItem;
			}
			throw new ApplicationException("Cannot resolve export item from farm item.");
		}

		public FarmExportItemCollection GetExportItems(FarmItemCollection items)
		{
			ExportItemAccumulator exportItemAccumulator = new ExportItemAccumulator();
			SPFarmExportItemFactory exportItemFactory = new SPFarmExportItemFactory(exportItemAccumulator);
			SPSecurity.RunWithElevatedPrivileges(delegate
			{
				foreach (FarmItem farmItem in items)
				{
					// Each item gets its own resolver, but every resolver feeds the same
					// accumulator, so the returned collection gathers the results for all the
					// items.
					using (SPFarmItemResolver itemResolver = new SPFarmItemResolver(exportItemFactory, farmItem.Uri))
					{
						if (this.Farm != null)
						{
							itemResolver.Visit(this.Farm, farmItem.Uri);
						}
						else
						{
							itemResolver.Visit(this.DatabaseProvider.GetDatabase(), farmItem.Uri);
						}
					}
				}
			});
			return exportItemAccumulator.ExportItems;
		}

		public FileItemStream GetFileItemStream(FarmItemUri sought)
		{
			FileItemStreamAccumulator fileItemStreamAccumulator = new FileItemStreamAccumulator();
			SPFileStreamProvider streamProvider = new SPFileStreamProvider(fileItemStreamAccumulator);
			// This resolver is not disposed here. It is handed to FileItemStreamImpl together with
			// the accumulator, so it stays alive after this method returns.
			SPFarmItemResolver itemResolver = new SPFarmItemResolver(streamProvider, sought);
			SPSecurity.RunWithElevatedPrivileges(delegate
			{
				if (this.Farm != null)
				{
					itemResolver.Visit(this.Farm, sought);
				}
				else
				{
					itemResolver.Visit(this.DatabaseProvider.GetDatabase(), sought);
				}
			});
			return new FileItemStreamImpl(fileItemStreamAccumulator, itemResolver);
		}

		public void Search(FarmItemUri root, List<string> substrings, Action<FarmItem> sink, bool includeStreams)
		{
			// A null root means the search covers the whole tree. It first resolves the root item,
			// outside elevated privileges.
			if (root == null)
			{
				root = this.GetRoot().Uri;
			}
			AttachmentSearcher searcher = new AttachmentSearcher(substrings, sink, includeStreams);
			SPSecurity.RunWithElevatedPrivileges(delegate
			{
				using (SPFarmItemResolver itemResolver = new SPFarmItemResolver(searcher, root))
				{
					if (this.Farm != null)
					{
						itemResolver.Visit(this.Farm, root);
					}
					else
					{
						itemResolver.Visit(this.DatabaseProvider.GetDatabase(), root);
					}
				}
			});
		}

		public bool IsSiteContainObject(FarmItemUri webSiteObjectUri, string objectServerRelativeUrl)
		{
			ByServerUrlItemDetector detector = new ByServerUrlItemDetector(objectServerRelativeUrl);
			SPSecurity.RunWithElevatedPrivileges(delegate
			{
				using (SPFarmItemResolver itemResolver = new SPFarmItemResolver(detector, webSiteObjectUri))
				{
					if (this.Farm != null)
					{
						itemResolver.Visit(this.Farm, webSiteObjectUri);
					}
					else
					{
						itemResolver.Visit(this.DatabaseProvider.GetDatabase(), webSiteObjectUri);
					}
				}
			});
			// Read only after the walk is finished; it stays false unless the detector matched the
			// server-relative url.
			return detector.IsDetected;
		}

		private FarmItem FindItem(FarmItemUri sought)
		{
			ItemAccumulator itemAccumulator = new ItemAccumulator();
			SPFarmItemFactory itemFactory = new SPFarmItemFactory(itemAccumulator);
			SPSecurity.RunWithElevatedPrivileges(delegate
			{
				using (SPFarmItemResolver itemResolver = new SPFarmItemResolver(itemFactory, sought))
				{
					if (this.Farm != null)
					{
						itemResolver.Visit(this.Farm, sought);
					}
					else
					{
						itemResolver.Visit(this.DatabaseProvider.GetDatabase(), sought);
					}
				}
			});
			return itemAccumulator.Item;
		}

		/// <summary>
		/// Disposes the holder, if there is one. For the attached holder this removes the database
		/// from the web application it was added to.
		/// </summary>
		public void Dispose()
		{
			if (this.DatabaseProvider != null)
			{
				this.DatabaseProvider.Dispose();
			}
		}
	}
}
