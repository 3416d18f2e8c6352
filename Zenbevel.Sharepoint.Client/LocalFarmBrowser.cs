/*
 * Adapts the farm-layer browser to the client browsing interface. Each call converts the client
 * object's URI to a farm URI, queries the wrapped browser, and converts the returned farm items
 * back to client objects. The wrapped browser belongs to the LocalFarm that created this adapter,
 * so Dispose here leaves it open.
 */
using System;
using Zenbevel.MsSql;
using Zenbevel.Sharepoint;

namespace Zenbevel.Sharepoint.Client
{
    internal class LocalFarmBrowser : FarmBrowser, IDisposable
    {
        private Zenbevel.Sharepoint.FarmBrowser FarmBrowser;

        public LocalFarmBrowser(Zenbevel.Sharepoint.FarmBrowser farmBrowser)
        {
            FarmBrowser = farmBrowser;
        }

        public FarmObject GetRoot()
        {
            return FarmObjectConverter.GetFarmObject(FarmBrowser.GetRoot());
        }

        /// <summary>
        /// GetFarmObjects maps null to null, so if the wrapped browser returns null children, the
        /// result is null rather than an empty collection.
        /// </summary>
        public FarmObjectCollection GetChildren(FarmObject parent)
        {
            var farmItemUri = FarmObjectConverter.GetFarmItemUri(parent.ObjectUri);
            var children = FarmBrowser.GetChildren(farmItemUri);
            return FarmObjectConverter.GetFarmObjects(children);
        }

        public FarmObject GetParent(FarmObject child)
        {
            var farmItemUri = FarmObjectConverter.GetFarmItemUri(child.ObjectUri);
            return FarmObjectConverter.GetFarmObject(FarmBrowser.GetParentItem(farmItemUri));
        }

        public bool IsSiteContainObject(FarmObject webSiteObject, string objectServerRelativeUrl)
        {
            return FarmBrowser.IsSiteContainObject(FarmObjectConverter.GetFarmItemUri(webSiteObject.ObjectUri), objectServerRelativeUrl);
        }

        /// <summary>
        /// Only the database location is filled in: the server, instance and database name of the
        /// database that holds the item.
        /// </summary>
        public FarmObjectDetails GetDetails(FarmObject requiringDetailObject)
        {
            FarmObjectDetails result = new FarmObjectDetails();
            var farmItem = FarmBrowser.GetItem(FarmObjectConverter.GetFarmItemUri(requiringDetailObject.ObjectUri));

            result.Location = new FarmObjectLocation();
            result.Location.Server = farmItem.ItemDatabase.Server;
            result.Location.Instance = farmItem.ItemDatabase.Instance;
            result.Location.Database = farmItem.ItemDatabase.Database;

            return result;
        }

        public FarmVersion GetVersion()
        {
            var version = FarmBrowser.GetVersion();
            // Copies all six version parts, field by field, into the client's FarmVersion type.
            return new FarmVersion(){
                Build = version.Build,
                Major = version.Major,
                MajorRevision = version.MajorRevision,
                Minor = version.Minor,
                MinorRevision = version.MinorRevision,
                Revision = version.Revision
            };
        }

        public void Dispose()
        {
        }
    }
}
