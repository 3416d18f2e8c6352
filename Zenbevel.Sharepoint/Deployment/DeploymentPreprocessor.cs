/*
 * Prepares the target of a SharePoint import before content arrives. FarmImportPreprocessor loads
 * the package's export settings when it is constructed. It can pick a subsite name that is free
 * under the target parent, and it can check that a root web being imported uses the same web
 * template as the target's root web. It also deletes whatever already sits where an import object
 * will land. UniqueNameGenerator, RequirementsChecker and DeploymentExportSettings support it, the
 * last two reading XML files from the deployment event's temporary directory.
 */
using System;
using System.IO;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Deployment;

namespace Zenbevel.Sharepoint.Deployment
{
    internal static class UniqueNameGenerator
    {
        /// <summary>
        /// Tries baseName first, then appends 2, 3 and so on; suffix starts at 1 but is incremented
        /// before use, so no candidate ends in 1. Example: with existing names "news" and "News2",
        /// base "news" yields "news3", because comparison ignores case.
        /// </summary>
        public static string Generate(string[] generateFrom, string baseName)
        {
            var result = baseName;
            var suffix = 1;
            while (IsContain(generateFrom, result))
            {
                result = GenerateName(baseName, ++suffix);
            }

            return result;
        }

        /// <summary>
        /// Linear scan using an ordinal comparison that ignores case.
        /// </summary>
        private static bool IsContain(string[] stringList, string sought)
        {
            foreach (var value in stringList)
            {
                if (value.Equals(sought, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        private static string GenerateName(string baseName, int suffix)
        {
            return string.Format("{0}{1}", baseName, suffix);
        }
    }


    internal class RequirementsChecker
    {
        private SPDeploymentEventArgs DeploymentArgs;
        private DeploymentRootObjectEnumerator RootObjectEnumerator;

        private DeploymentWebTemplateIDProvider SourceWebTemplateIDProvider;

        public RequirementsChecker(SPDeploymentEventArgs args)
        {
            DeploymentArgs = args;
            // Both package files are read from the event's temporary directory, joined with a
            // backslash.
            RootObjectEnumerator = new DeploymentRootObjectEnumerator(new DeploymentPackageFileReader(args.TempDirectoryPath + "\\RootObjectMap.xml"));
            SourceWebTemplateIDProvider = new DeploymentWebTemplateIDProvider(new DeploymentPackageFileReader(args.TempDirectoryPath + "\\Manifest.xml"));
        }

        /// <summary>
        /// Only a root object of type Web with an empty parent ID is checked, against the target's
        /// root web. On a mismatch an ApplicationException naming both template IDs is thrown;
        /// other root objects pass unchecked.
        /// </summary>
        public void CheckRootToRootWebTemplateCompatibility(SPSite targetSite)
        {
            RootObjectEnumerator.Enumerate(rootObject =>
            {
                if (rootObject.ObjectType.Equals("Web", StringComparison.OrdinalIgnoreCase) && rootObject.ParentID == Guid.Empty)
                {
                    using (var targetRootWeb = targetSite.RootWeb)
                    {
                        string source = SourceWebTemplateIDProvider.GetWebTemplateID();
                        string target = GetWebTemplateID(targetRootWeb);
                        if (!source.Equals(target, System.StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ApplicationException(string.Format("Different source '{0}' and target '{1}' web templates.", source, target));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Builds the ID in "template#configuration" form, so template STS with configuration 0
        /// gives "STS#0"; it is compared with the package's value ignoring case.
        /// </summary>
        private string GetWebTemplateID(SPWeb web)
        {
            var value = new StringBuilder();
            value.AppendFormat("{0}#{1}", web.WebTemplate, web.Configuration);
            return value.ToString();
        }
    }


    internal class DeploymentExportSettings
    {
        /// <summary>
        /// Filled once, from ExportSettings.xml, when the object is constructed.
        /// </summary>
        private System.Collections.Generic.List<DeploymentObject> DeploymentObjects = new System.Collections.Generic.List<DeploymentObject>();

        public DeploymentExportSettings(Microsoft.SharePoint.Deployment.SPDeploymentEventArgs args)
        {
            DeploymentObjectEnumerator enumerator = new DeploymentObjectEnumerator(new DeploymentPackageFileReader(args.TempDirectoryPath + "\\ExportSettings.xml"));
            enumerator.Enumerate(deploymentObject => DeploymentObjects.Add(deploymentObject));
        }

        /// <summary>
        /// Returns the first object with the given ID, or null when there is none.
        /// </summary>
        public DeploymentObject GetDeploymentObject(Guid objectID)
        {
            foreach (var deploymentObject in DeploymentObjects)
            {
                if (deploymentObject.ObjectID == objectID)
                {
                    return deploymentObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns direct children only, matched by ParentObjectID; the list is empty when there
        /// are none.
        /// </summary>
        public System.Collections.Generic.List<DeploymentObject> GetDeploymentObjectChildren(Guid objectID)
        {
            var result = new System.Collections.Generic.List<DeploymentObject>();
            foreach (var child in DeploymentObjects)
            {
                if (child.ParentObjectID == objectID)
                {
                    result.Add(child);
                }
            }

            return result;
        }
    }


    /// <summary>
    /// Pre-processing actions for SP import operation.
    /// </summary>
    internal class FarmImportPreprocessor
    {
        private SPDeploymentEventArgs Args;
        private FarmBrowser FarmBrowser;
        private SPImportSettings ImportSettings;
        private DeploymentExportSettings ExportSettings;

        /// <summary>
        /// ExportSettings.xml is read right away, so the package's temporary directory must already
        /// be populated.
        /// </summary>
        public FarmImportPreprocessor(SPDeploymentEventArgs args, FarmBrowser farmBrowser, SPImportSettings settings)
        {
            Args = args;
            FarmBrowser = farmBrowser;
            ImportSettings = settings;
            ExportSettings = new DeploymentExportSettings(Args);
        }

        /// <summary>
        /// In case if subsite with the same url already exist in the site matched with <see cref="Microsoft.SharePoint.Deployment.SPObjectDeploymentInfo.TargetParentUrl"/>,
        /// generate a new unique url within the given parent scope.
        /// </summary>
        /// <param name="importObject">Import web object.</param>
        /// <param name="basePart">Subsite base name.</param>
        /// <returns>Unique and avaiable value for subsite url name.</returns>
        public string GenerateUniqueSubsiteName(Microsoft.SharePoint.Deployment.SPImportObject importObject, string basePart)
        {
            // Both the site and the web are disposed once the name has been chosen.
            using (var targetSite = new SPSite(ImportSettings.SiteUrl))
            using (var targetWeb = targetSite.OpenWeb(importObject.TargetParentUrl))
            {
                return GenerateUniqueSubsiteUrl(targetWeb, basePart);
            }
        }

        /// <summary>
        /// A null web, or one without subwebs, returns baseName unchanged.
        /// </summary>
        private string GenerateUniqueSubsiteUrl(SPWeb web, string baseName)
        {
            var result = baseName;
            if (web != null && web.Webs != null && web.Webs.Count > 0)
            {
                result = UniqueNameGenerator.Generate(web.Webs.Names, baseName);
            }

            return result;
        }

        public void CheckRootToRootWebTemplateCompatibility(SPSite targetSite)
        {
            // A new RequirementsChecker is built on each call, so the root object map and manifest
            // are read every time.
            RequirementsChecker checker = new RequirementsChecker(Args);
            checker.CheckRootToRootWebTemplateCompatibility(targetSite);
        }

        /// <summary>
        /// Remove original targets.
        /// </summary>
        /// <param name="targetSite">Target site.</param>
        /// <param name="importObject">Import object.</param>
        public void RemoveExistingTargets(SPSite targetSite, Microsoft.SharePoint.Deployment.SPImportObject importObject)
        {
            using (SPWeb targetWeb = targetSite.OpenWeb(importObject.TargetParentUrl))
            {
                switch (importObject.Type)
                {
                    case SPDeploymentObjectType.Web:
                        // Importing the source root web onto the target root web with no new name
                        // clears the target in place. Subwebs are removed first, then lists, files
                        // and folders; the root web itself is kept.
                        if (targetWeb.IsRootWeb &&
                            (importObject.Type == SPDeploymentObjectType.Web) &&
                            (importObject.ParentId == Guid.Empty) && String.IsNullOrEmpty(importObject.TargetName))
                        {
                            using (new UnsafeUpdatesGuard(targetWeb)) // remove webs & content
                            {
                                RemoveChildrenWebs(targetWeb);
                                RemoveContent(targetWeb);
                            }
                        }
                        else
                        {
                            // A web imported at top level is named by its target name; otherwise
                            // the last segment of the source URL names the subweb to delete. Any
                            // exception from Delete, including one for a name with no web, is
                            // ignored.
                            string childWebName = importObject.ParentId == Guid.Empty ? importObject.TargetName : Path.GetFileName(importObject.SourceUrl);

                            try
                            {
                                targetWeb.Webs.Delete(childWebName);
                            }
                            catch { }
                        }
                        break;
                    case SPDeploymentObjectType.List:
                        string objectName = Path.GetFileName(importObject.SourceUrl);
                        // The list URL is joined with a slash, whether or not the parent URL ends
                        // with one.
                        string objectUrl = importObject.TargetParentUrl.TrimEnd('/') + "/" + objectName;
                        // A URL that resolves to no list gives null, and nothing is removed;
                        // AllowDeletion is switched on first so Delete is permitted.
                        SPList list = TryGetSPList(targetWeb, objectUrl);
                        if (list != null)
                        {
                            list.AllowDeletion = true;
                            list.Delete();
                        }
                        break;
                    default:
                        // Other object types are located through the export settings. The exported
                        // URL is cut from the first occurrence of the source file name to its end;
                        // for example, "Shared Documents/Plans/a.docx" with name "a.docx" gives
                        // "a.docx", which is resolved against the target web.
                        string itemName = Path.GetFileName(importObject.SourceUrl);
                        DeploymentObject obj = ExportSettings.GetDeploymentObject(importObject.Id);
                        if (obj != null)
                        {
                            int index = obj.ObjectUrl.IndexOf(itemName);
                            string url = obj.ObjectUrl.Substring(index, obj.ObjectUrl.Length - index);
                            object deploymentObject = TryGetSPObject(targetWeb, url);
                            if (deploymentObject != null)
                            {
                                // Only files, list items and folders are deleted; an object of any
                                // other type is left in place.
                                if (deploymentObject is SPFile)
                                {
                                    (deploymentObject as SPFile).Delete();
                                }
                                else if (deploymentObject is SPListItem)
                                {
                                    (deploymentObject as SPListItem).Delete();
                                }
                                else if (deploymentObject is SPFolder)
                                {
                                    (deploymentObject as SPFolder).Delete();
                                }
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Deletes items from the last index down to the first, re-reading list.Items each time and
        /// calling Update after each delete; an item whose deletion throws is skipped.
        /// </summary>
        private void RemoveContent(SPList list)
        {
            if (list != null)
            {
                SPListItemCollection items = list.Items;
                if (items != null && items.Count > 0)
                {
                    int count = items.Count;
                    for (int i = (count - 1); i > -1; i--)
                    {
                        SPListItem item = list.Items[i];
                        try
                        {
                            item.Delete();
                            list.Update();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Any exception from GetList, such as for an unknown URL, turns into a null result.
        /// </summary>
        private SPList TryGetSPList(SPWeb web, string listUrl)
        {
            try
            {
                SPList result = web.GetList(listUrl);
                return result;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Any exception from GetObject turns into a null result.
        /// </summary>
        private object TryGetSPObject(SPWeb web, string objectUrl)
        {
            try
            {
                object result = web.GetObject(objectUrl);
                return result;
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Removes grandchildren first, because a web that still has subwebs cannot be deleted.
        /// Goes backwards because a deleted web leaves the collection.
        /// </summary>
        private void RemoveChildrenWebs(SPWeb web)
        {
            // Each child web is opened with unsafe updates allowed before its own subwebs and then
            // itself are deleted.
            if (web.Webs != null)
            {
                for (int i = (web.Webs.Count - 1); i > -1; i--)
                {
                    using (SPWeb childWeb = web.Webs[i])
                    {
                        childWeb.AllowUnsafeUpdates = true;
                        RemoveChildrenWebs(childWeb);
                        childWeb.Delete();
                    }
                }
            }
        }

        /// <summary>
        /// Clears web-level content in a fixed order: lists first, then files, then folders.
        /// </summary>
        private void RemoveContent(SPWeb web)
        {
            RemoveLists(web);
            RemoveFiles(web);
            RemoveFolders(web);
        }

        /// <summary>
        /// Deletable lists are removed whole, walking from the end of the collection. An
        /// undeletable list keeps its structure and has its items cleared only when versioning is
        /// enabled; failed deletes are ignored.
        /// </summary>
        private void RemoveLists(SPWeb web)
        {
            if (web.Lists != null)
            {
                int count = web.Lists.Count;
                for (int i = (count - 1); i > -1; i--)
                {
                    SPList list = web.Lists[i];
                    if (list.AllowDeletion)
                    {
                        try
                        {
                            list.Delete();
                        }
                        catch
                        {
                        }
                    }
                    else if (list.EnableVersioning)
                    {
                        RemoveContent(list);
                    }
                }
            }
        }

        /// <summary>
        /// Files are deleted by URL from the end of the collection; a file whose deletion throws is
        /// skipped.
        /// </summary>
        private void RemoveFiles(SPWeb web)
        {
            if (web.Files != null)
            {
                int count = web.Files.Count;
                for (int i = (count - 1); i > -1; i--)
                {
                    try
                    {
                        web.Files.Delete(web.Files[i].Url);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Folders are deleted from the end of the collection, and each failure is ignored.
        /// </summary>
        private void RemoveFolders(SPWeb web)
        {
            int countFolders = web.Folders.Count;
            for (int i = (countFolders - 1); i > -1; i--)
            {
                try
                {
                    SPFolder folder = web.Folders[i];
                    folder.Delete();
                }
                catch { }
            }
        }
    }
}
