/*
 * Converts between the farm layer's item types and the client's object types, in both directions.
 * Farm locations cross the boundary as URI hierarchies: each side's URI is rebuilt from the
 * other's GetUriHierarchy result. The converters map null input to null. The list versions convert
 * element by element, so a null element becomes a null entry. Converting back from an ExportObject
 * needs a FarmBrowser, because the export item must hold the live farm item looked up by URI
 * rather than a converted copy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zenbevel.Sharepoint.Common;
using Zenbevel.Sharepoint.Deployment;
using Zenbevel.Sharepoint;

namespace Zenbevel.Sharepoint.Client
{
    internal static class FarmObjectConverter
    {
        /// <summary>
        /// The argument is dereferenced without a check, so it must not be null; only its hierarchy
        /// is carried over, not the object itself.
        /// </summary>
        public static Zenbevel.Sharepoint.FarmItemUri GetFarmItemUri(FarmObjectUri farmObjectUri)
        {
            return new Zenbevel.Sharepoint.FarmItemUri(farmObjectUri.GetUriHierarchy());
        }

        public static FarmObject GetFarmObject(Zenbevel.Sharepoint.FarmItem item)
        {
            FarmObject result = null;
            if (item != null)
            {
                result = new FarmObject();
                result.FarmObjectType = EnumConverter.Convert<Zenbevel.Sharepoint.FarmItemType, FarmObject.ObjectType>(item.ItemType);
                result.Name = item.Name;
                result.HasChildren = item.HasChildren;
                result.ObjectUri = new FarmObjectUri(item.Uri.GetUriHierarchy());
                result.ServerRelativeUrl = item.ServerRelativeUrl;
                result.SiteCollectionUrl = item.SiteCollectionUrl;
            }
            return result;
        }

        /// <summary>
        /// A null sequence gives a null collection, while an empty sequence gives an empty
        /// collection.
        /// </summary>
        public static FarmObjectCollection GetFarmObjects(IEnumerable<Zenbevel.Sharepoint.FarmItem> items)
        {
            FarmObjectCollection result = null;
            if (items != null)
            {
                result = new FarmObjectCollection();
                foreach (var item in items)
                    result.Add(GetFarmObject(item));
            }
            return result;
        }

        public static ExportObject GetExportObject(ExportItem item)
        {
            ExportObject result = null;
            if (item != null)
            {
                result = new ExportObject();
                result.SiteUrl = item.SiteUrl;
                result.WebUrl = item.WebUrl;
                result.ObjectTypeName = item.ObjectTypeName;
                result.DeploymentObjectID = item.DeploymentObjectID;
                result.DeploymentObjectParentID = item.DeploymentObjectParentID;
                result.DeploymentObjectType = EnumConverter.Convert<Zenbevel.Sharepoint.Deployment.DeploymentObjectType, DeploymentObjectType>(item.DeploymentObjectType);
                result.ExcludeChildren = item.ExcludeChildren;
                result.IncludeDescendants = EnumConverter.Convert<Zenbevel.Sharepoint.Deployment.IncludeDescendants, IncludeDescendants>(item.IncludeDescendants);
                result.ObjectUrl = item.ObjectUrl;
                // The nested farm item is converted as well, so the export object carries a full
                // client FarmObject, or null when the item has none.
                result.FarmObject = GetFarmObject(item.FarmItem);
            }
            return result;
        }

        public static List<ExportObject> GetExportObjects(IEnumerable<ExportItem> items)
        {
            List<ExportObject> result = null;
            if (items != null)
            {
                result = new List<ExportObject>();
                foreach (var item in items)
                    result.Add(GetExportObject(item));
            }
            return result;
        }

        /// <summary>
        /// Looks up the item by the URI of exportObject.FarmObject, which must be set. When the
        /// browser finds nothing, null comes back, just as for a null exportObject.
        /// </summary>
        public static ExportItem GetExportItem(ExportObject exportObject, Zenbevel.Sharepoint.FarmBrowser farmBrowser)
        {
            ExportItem result = null;
            if (exportObject != null)
            {
                var farmItem = farmBrowser.GetItem(GetFarmItemUri(exportObject.FarmObject.ObjectUri));
                if (farmItem != null)
                {
                    result = new ExportItem();
                    result.SiteUrl = exportObject.SiteUrl;
                    result.WebUrl = exportObject.WebUrl;
                    result.ObjectTypeName = exportObject.ObjectTypeName;
                    result.DeploymentObjectID = exportObject.DeploymentObjectID;
                    result.DeploymentObjectParentID = exportObject.DeploymentObjectParentID;
                    // The enum conversions here run in the reverse direction of GetExportObject,
                    // with the client type first.
                    result.DeploymentObjectType = EnumConverter.Convert<DeploymentObjectType, Zenbevel.Sharepoint.Deployment.DeploymentObjectType>(exportObject.DeploymentObjectType);
                    result.ExcludeChildren = exportObject.ExcludeChildren;
                    result.IncludeDescendants = EnumConverter.Convert<IncludeDescendants, Zenbevel.Sharepoint.Deployment.IncludeDescendants>(exportObject.IncludeDescendants);
                    result.ObjectUrl = exportObject.ObjectUrl;
                    // The looked-up live item is stored here, not a conversion of
                    // exportObject.FarmObject.
                    result.FarmItem = farmItem;
                }
            }
            return result;
        }
    }
}
