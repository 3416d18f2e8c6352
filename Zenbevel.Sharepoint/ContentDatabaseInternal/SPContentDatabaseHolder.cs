/*
 * Declares a disposable holder that hands out a SharePoint content database through one accessor.
 */
namespace Zenbevel.Sharepoint.ContentDatabaseInternal
{
    using System;
    using Zenbevel.Sharepoint.Deployment;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;

    internal interface SPContentDatabaseHolder : IDisposable
    {
        SPContentDatabase GetDatabase();
    }
}
