/*
 * Declares a visitor with one Visit overload for each kind of SharePoint object, each receiving
 * the object and its FarmItemUri. It also declares an action that processes farm items, export
 * items or file streams. The overload is chosen by the argument's compile-time type, so a caller
 * must pass the specific type.
 */
namespace Zenbevel.Sharepoint
{
    using System;
    using Microsoft.SharePoint.Administration;
    using System.Diagnostics;
    using Microsoft.SharePoint;
    using System.IO;
    using Deployment;

    interface SPFarmVisitor : IDisposable
    {
		void Visit(SPFarm item, FarmItemUri uri);
		void Visit(SPWebService item, FarmItemUri uri);
		void Visit(SPWebApplication item, FarmItemUri uri);
		void Visit(SPContentDatabase item, FarmItemUri uri);
		void Visit(SPSite item, FarmItemUri uri);
		void Visit(SPWeb item, FarmItemUri uri);
		void Visit(SPList item, FarmItemUri uri);	
		void Visit(SPListItem item, FarmItemUri uri);
		void Visit(SPAttachement attachment, FarmItemUri uri);
		void Visit(SPDocumentLibrary item, FarmItemUri uri);
		void Visit(SPDocumentLibraryFolder item, FarmItemUri uri);
		void Visit(SPDocumentLibraryItem item, FarmItemUri uri);
		void Visit(SPDocumentLibraryItemVersion item, FarmItemUri uri);
    }

    /// <summary>
    /// Each overload takes a different kind of result: a browsed item, an export item or a file's
    /// content stream.
    /// </summary>
    interface SPFarmVisitorAction : IDisposable
    {
        void Process(FarmItem item);
        void Process(ExportItem exportItem);
        void Process(Stream fileStream);
    }
}
