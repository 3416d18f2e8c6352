/*
 * Declares the contract for browsing a SharePoint farm as a tree of FarmItems addressed by
 * FarmItemUri. It also covers turning items into ExportItems, opening file streams and searching.
 * FarmExport uses GetParentItem and GetExportItem to move up the tree and build export items. The
 * FarmItemType enum classifies each node.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint;
using System.Security.Permissions;
using Zenbevel.Sharepoint.Deployment;
using Microsoft.SharePoint.Deployment;
using System.Security.Principal;
using Zenbevel.Native;

namespace Zenbevel.Sharepoint
{
    public interface FarmBrowser : IDisposable
    {
        FarmItem GetRoot();
        FarmItem GetItem(FarmItemUri sought);
        IEnumerable<FarmItem> GetChildren(FarmItemUri sought);
        /// <summary>
        /// FarmExport passes the result straight to IsExportableItem and IsCollectionContainItem
        /// without a null check, so this must return an item for every child it is given.
        /// </summary>
        FarmItem GetParentItem(FarmItemUri child);
        Deployment.FarmExportItemCollection GetExportItems(FarmItemCollection items);
        Deployment.ExportItem GetExportItem(FarmItem exportItem);
        FileItemStream GetFileItemStream(FarmItemUri sought);
        /// <summary>
        /// Results are pushed to the sink callback one at a time rather than returned as a
        /// collection.
        /// </summary>
        void Search(FarmItemUri root, List<String> substrings, Action<FarmItem> sink, bool includeStreams);
        FarmVersion GetVersion();
        bool IsSiteContainObject(FarmItemUri webSiteObjectUri, String objectServerRelativeUrl);
    }

    public interface FileItemStream : IDisposable
    {
        Stream GetStream();
    }

	/// <summary>
	/// The values are implicit, counting from 0 in declaration order, so inserting a member
	/// renumbers every member after it. FarmExport treats List through DocumentLibraryItemVersion
	/// as exportable.
	/// </summary>
	public enum FarmItemType
    {
        Unknown,
        Farm,
        WebService,
        WebApplication,
        ContentDatabase,
        Site,
        Web,
        List,
        ListItem,
        ListItemAttachment,
        DocumentLibrary,
		DocumentLibraryFolder,
		DocumentLibraryItem,
		DocumentLibraryItemVersion
    }
    
}
