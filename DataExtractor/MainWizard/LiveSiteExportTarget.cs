/*
 * Supplies extra export objects when exporting into an existing site. For every parent in the
 * hierarchy of each requested object, it maps the parent's URL onto the target site. If the
 * browser reports that the site lacks it, the parent is added, flagged to be exported alone. The
 * URL helpers turn a server-relative object URL into a path under the target site.
 */
using System;
using System.IO;

using System.Collections.Generic;
using System.Linq;

using Zenbevel.Sharepoint.Client;

namespace DataExtractor.MainWizard
{
    public class LiveSiteExportTarget : TrueExportTarget
    {
        FarmBrowser LiveSiteFarmBrowser;
        FarmObject TargetSiteObject;

        public LiveSiteExportTarget(FarmBrowser farmBrowser, FarmObject targetSiteObject)
        {
            LiveSiteFarmBrowser = farmBrowser;
            TargetSiteObject = targetSiteObject;
        }
        
        // This method should returns only objects that found in parents of required objects.
        public List<ExportObject> GetAdditionalExportObjects(SiteCollectionExporter exporter, List<ExportObject> exportObjects)
        {
            List<ExportObject> parentObjects = new List<ExportObject>();            
            foreach (ExportObject rootObj in exportObjects)
            {
                List<ExportObject> parentsHierarchy = exporter.GetParentObjectsHierarchy(rootObj);
                foreach (ExportObject parent in parentsHierarchy)
                {
                    // Url on target site
                    string objUrl = GetTargetSiteRelativeUrl(parent);

                    // Now check if such object exists in target Site
                    if (!LiveSiteFarmBrowser.IsSiteContainObject(TargetSiteObject, objUrl))
                    {
                        // The parent is exported without its children and with no descendants, so
                        // only the container itself is added.
                        parent.ExcludeChildren = true;
                        parent.IncludeDescendants = IncludeDescendants.None;

                        parentObjects.Add(parent);
                    }
                }                
            }
            return parentObjects;
        }

        // Get relative url of export object from parent web
        string GetWebRelativeUrl(ExportObject exportObject)
        {
            // Parent web
            UriBuilder parentWebUri = new UriBuilder(exportObject.WebUrl);
            string parentWebServerRelativeUrl = NormalizeUrlPath(parentWebUri.Path);

            // Object
            string objServerRelativeUrl = NormalizeUrlPath(exportObject.FarmObject.ServerRelativeUrl);
            // Example: a WebUrl path of /sites/a/web becomes \sites\a\web, and the object
            // /sites/a/web/Lists/Docs becomes \sites\a\web\Lists\Docs. Cutting the prefix gives
            // \Lists\Docs, and the trim gives Lists\Docs. Without a matching prefix, the whole
            // normalized path is kept minus its leading backslashes.
            if (objServerRelativeUrl.StartsWith(parentWebServerRelativeUrl))
            {
                objServerRelativeUrl = objServerRelativeUrl.Substring(parentWebServerRelativeUrl.Length,
                    objServerRelativeUrl.Length - parentWebServerRelativeUrl.Length);
            }

            return objServerRelativeUrl.TrimStart('\\');
        }
        
        // Calculates Url relative to TargetSite
        string GetTargetSiteRelativeUrl(ExportObject exportObject)
        {
            string webRelativeUrl = GetWebRelativeUrl(exportObject);
            // The trimmed input keeps Path.Combine from treating the web part as rooted and
            // dropping the site URL. With /sites/t it gives /sites/t\Lists\Docs on Windows.
            return System.IO.Path.Combine(TargetSiteObject.ServerRelativeUrl, webRelativeUrl);
        }

        // Represent /My/path as \My\path
        private string NormalizeUrlPath(string path)
        {
            return path.Replace("/", "\\");
        }
    }
}
