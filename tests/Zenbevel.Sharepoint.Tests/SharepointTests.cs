/*
 * Tests the farm browser layer directly against the shared TestFarm: browsing, containment checks,
 * name and stream search, file downloads, the administrator check, and export and import through
 * FarmExport and FarmImport. Export writes a package into a fresh temp folder, waits for
 * ExportCompletedHandler and requires the event statuses to be exactly "Completed"; the import
 * tests consume such folders. Traced captures a deployment class's private trace so tests can
 * check failures that no error handler receives. BrowseAndSearchTests joins the same collection,
 * so both classes use the one farm.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.SharePoint;
using Xunit;
using Zenbevel.Exceptions.Agent;
using Zenbevel.Sharepoint.Deployment;

namespace Zenbevel.Sharepoint.Tests
{
    /// <summary>
    /// The collection attribute gives this class the single TestFarm shared by the "Farm"
    /// collection.
    /// </summary>
    [Collection(TestFarm.Collection)]
    public class SharepointTests
    {
        readonly TestFarm Farm;
        public SharepointTests(TestFarm farm) { Farm = farm; }

        /// <summary>
        /// Single throws unless exactly one child has the name.
        /// </summary>
        static FarmItem Child(FarmBrowser b, FarmItem parent, string name) => b.GetChildren(parent.Uri).Single(i => i.Name == name);

        /// <summary>The root web of the site, then the named items below it.</summary>
        internal static FarmItem Find(FarmBrowser b, string site, params string[] path)
        {
            // The path from the farm root runs through the WSS service, the "SharePoint - 80"
            // application, the site by URL, and its "Root Site" web.
            var item = Child(b, Child(b, Child(b, Child(b, b.GetRoot(), "WSS"), "SharePoint - 80"), site), "Root Site");
            return path.Aggregate(item, (parent, name) => Child(b, parent, name));
        }

        /// <summary>
        /// Disposes the file item after its stream has been read to the end.
        /// </summary>
        static string Read(FileItemStream file) { using (file) return new StreamReader(file.GetStream()).ReadToEnd(); }

        static string Export(FarmBrowser b, IEnumerable<ExportItem> items)
        {
            var export = new FarmExport(b);
            var settings = export.GetSettings();
            // A new GUID-named folder keeps each export's package apart.
            settings.FileLocation = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            settings.ExportItems = new FarmExportItemCollection();
            foreach (var item in items) settings.ExportItems.Add(item);
            export.SetSettings(settings);
            // A completed event adds its status and an error adds Unknown, so any error changes
            // the joined text, e.g. "Unknown,Completed".
            var statuses = new List<DeploymentStatus>();
            var done = new ManualResetEventSlim();
            export.CompletedEventHandler += (o, e) => statuses.Add(e.Status);
            export.ErrorEventHandler += (o, e) => statuses.Add(DeploymentStatus.Unknown);
            export.ExportCompletedHandler += done.Set;
            // Handlers are attached before StartExport, so no event can fire unobserved.
            export.StartExport();
            Assert.True(done.Wait(60000));
            Assert.Equal("Completed", string.Join(",", statuses));
            return settings.FileLocation;
        }

        [Fact]
        public void BrowsesTheFarm()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                Assert.Equal(TestFarm.FarmName, b.GetRoot().Name);
                Assert.Equal(14, b.GetVersion().Major);
                var library = Find(b, TestFarm.Source, "Documents");
                // Children are expected in fixture order: the document, then the two folders.
                Assert.Equal(new[] { "report.txt", "Archive", "Empty" }, b.GetChildren(library.Uri).Select(i => i.Name));
                Assert.True(Child(b, library, "Archive").HasChildren);
                Assert.False(Child(b, library, "Empty").HasChildren);
                var version = Child(b, Child(b, library, "report.txt"), "2.0");
                Assert.Equal(FarmItemType.DocumentLibraryItemVersion, b.GetItem(version.Uri).ItemType);
                // 10 is the length of "report 2.0", the content of version 2.0.
                Assert.Equal(10, version.Size);
                Assert.Equal("report.txt", b.GetParentItem(version.Uri).Name);
            }
        }

        [Fact]
        public void TellsWhetherASiteContainsAUrl()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                var web = Find(b, TestFarm.Source);
                Assert.True(b.IsSiteContainObject(web.Uri, "/sites/source/Shared Documents"));
                Assert.True(b.IsSiteContainObject(web.Uri, "/sites/source/Shared Documents/Archive/old.txt"));
                // Missing is not in the fixture.
                Assert.False(b.IsSiteContainObject(web.Uri, "/sites/source/Shared Documents/Missing"));
            }
        }

        [Fact]
        public void SearchesVersionsAndAttachmentsByNameParts()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                var found = new List<FarmItem>();
                // The terms differ in case and padding from the names, yet the versions of
                // report.txt are expected as hits; both searches append to the same list.
                b.Search(Find(b, TestFarm.Source).Uri, new List<string> { "REP", " txt " }, found.Add, false);
                b.Search(Find(b, TestFarm.Source).Uri, new List<string> { "notes" }, found.Add, false);
                Assert.Equal(new[] { "1.0", "2.0", "notes.txt" }, found.Select(i => i.Name));
                Assert.Equal(FarmItemType.ListItemAttachment, found[2].ItemType);
            }
        }

        [Fact]
        public void SearchesWithStreams()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                var found = new List<string>();
                // With includeStreams true, each hit's OpenStream yields that version's content.
                b.Search(Find(b, TestFarm.Source).Uri, new List<string> { "report" }, i => found.Add(new StreamReader(i.OpenStream()).ReadToEnd()), true);
                Assert.Equal(new[] { "report 1.0", "report 2.0" }, found);
            }
        }

        [Fact]
        public void DownloadsAnAttachment()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
                Assert.Equal("notes", Read(b.GetFileItemStream(Find(b, TestFarm.Source, "Tasks", "1_.000", "notes.txt").Uri)));
        }

        [Fact]
        public void DownloadsOnlyFilesThatExist()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                var item = Find(b, TestFarm.Source, "Tasks", "1_.000");
                // 1_.000 is a list item, not a file, so opening it as a file stream is expected to
                // throw ApplicationException.
                Assert.Throws<ApplicationException>(() => b.GetFileItemStream(item.Uri));
                var missing = new FarmItemUri(item.Uri);
                missing.AppendNextLevelValue("missing.txt");
                // A URI one level below the item, naming an attachment that does not exist, is
                // expected to give FileNotFoundException.
                Assert.Throws<FileNotFoundException>(() => b.GetFileItemStream(missing));
            }
        }

        [Fact]
        public void RefusesAUserWhoIsNotAFarmAdministrator()
        {
            // The finally block restores the current user so the other tests can still open the
            // farm.
            Farm.SetAdministrators("someone-else");
            try { Assert.Throws<CannotOpenFarmCurrentUserIsNotSharepointAdministrator>(() => FarmBrowserFactory.CreateLocalFarmBrowser()); }
            finally { Farm.SetAdministrators(Environment.UserName); }
        }

        [Fact]
        public void ExportsADocumentForItsVersions()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                // The children of report.txt are its versions; GetSupportedExportItems is expected
                // to reduce them to one item, the document itself.
                var versions = b.GetChildren(Find(b, TestFarm.Source, "Documents", "report.txt").Uri).Select(b.GetExportItem).ToList();
                var items = new FarmExport(b).GetSupportedExportItems(versions);
                Assert.Equal("report.txt", items.Single().FarmItem.Name);
                var folder = Export(b, items);
                Assert.True(File.Exists(Path.Combine(folder, "aspe_exported_data.cmp")));
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void ImportsAPackageIntoAnotherSite()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                var import = new FarmImport(b);
                var settings = import.GetSettings();
                // Exports the source Documents library and uses that package folder for the import
                // into the target root web.
                settings.FileLocation = Export(b, new[] { b.GetExportItem(Find(b, TestFarm.Source, "Documents")) });
                settings.RootObject = Find(b, TestFarm.Target);
                import.SetSettings(settings);
                var errors = new List<DeploymentErrorEventArgs>();
                var done = new ManualResetEventSlim();
                import.ErrorEventHandler += (o, e) => errors.Add(e);
                import.ImportCompletedHandler += done.Set;
                import.StartImport();
                Assert.True(done.Wait(60000));
                Assert.Empty(errors);
                // The import is expected to leave the package folder empty.
                Assert.Empty(Directory.GetFiles(settings.FileLocation));
                Directory.Delete(settings.FileLocation);
                // The imported document must carry version 2.0 with its original content.
                var version = Find(b, TestFarm.Target, "Documents", "report.txt", "2.0");
                Assert.Equal("report 2.0", Read(b.GetFileItemStream(version.Uri)));
            }
        }

        /// <summary>Runs the job with the deployment class's trace written to a string, and returns it.</summary>
        static string Traced(Type type, Action job)
        {
            // Reads a non-public static Tracer field by reflection; GetField gives null if the
            // type has no such field, and the call then throws.
            var tracer = (System.Diagnostics.TraceSource)type.GetField("Tracer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            var level = tracer.Switch.Level;
            var text = new StringWriter();
            var listener = new System.Diagnostics.TextWriterTraceListener(text);
            // All levels are let through while the job runs; the finally block removes the
            // listener and restores the old level so later tests are not traced.
            tracer.Switch.Level = System.Diagnostics.SourceLevels.All;
            tracer.Listeners.Add(listener);
            try { job(); }
            finally { tracer.Listeners.Remove(listener); tracer.Switch.Level = level; }
            return text.ToString();
        }

        /// <summary>Starts the export or import and waits until it completes; false on time-out.</summary>
        static bool Run(FarmExport export) { var done = new ManualResetEventSlim(); export.ExportCompletedHandler += done.Set; export.StartExport(); return done.Wait(60000); }
        /// <summary>
        /// The handler is attached before the start, so completion cannot be missed; the wait gives
        /// up after 60 seconds.
        /// </summary>
        static bool Run(FarmImport import) { var done = new ManualResetEventSlim(); import.ImportCompletedHandler += done.Set; import.StartImport(); return done.Wait(60000); }

        [Fact]
        public void RunFailuresAreTracedWithNoErrorHandler()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                var export = new FarmExport(b);
                var settings = export.GetSettings();
                // This folder is never created, so the export is expected to fail with
                // DirectoryNotFoundException.
                settings.FileLocation = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
                settings.ExportItems = new FarmExportItemCollection { b.GetExportItem(Find(b, TestFarm.Source, "Tasks")) };
                // No error handler is attached, so the failure has to show in the trace, with no
                // NullReferenceException beside it.
                var trace = Traced(typeof(FarmExport), () => Assert.True(Run(export)));
                Assert.Contains("DirectoryNotFoundException", trace);
                Assert.DoesNotContain("NullReferenceException", trace);

                var import = new FarmImport(b);
                import.GetSettings().FileLocation = Directory.CreateDirectory(settings.FileLocation).FullName;
                import.GetSettings().RootObject = Find(b, TestFarm.Target);
                // The folder now exists but holds no package, so the import is expected to trace
                // FileNotFoundException.
                trace = Traced(typeof(FarmImport), () => Assert.True(Run(import)));
                Assert.Contains("FileNotFoundException", trace);
                Assert.DoesNotContain("NullReferenceException", trace);
                // Run again with a handler attached, the same failure must arrive as exactly one
                // error event.
                var errors = new List<DeploymentErrorEventArgs>();
                import.ErrorEventHandler += (o, e) => errors.Add(e);
                Assert.True(Run(import));
                Assert.Single(errors);
                Directory.Delete(settings.FileLocation, true);
            }
        }

        [Fact]
        public void ShareMappingFailuresAreReportedAsErrors()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                var errors = new List<DeploymentErrorEventArgs>();
                var export = new FarmExport(b);
                // Export and import both point at a share with credentials; each must still
                // complete and report one FatalError.
                export.GetSettings().FileLocation = @"\\server\share";
                export.GetSettings().FileLocationCredentials = new System.Net.NetworkCredential("user", "password", "domain");
                export.GetSettings().ExportItems = new FarmExportItemCollection { b.GetExportItem(Find(b, TestFarm.Source, "Tasks")) };
                export.ErrorEventHandler += (o, e) => errors.Add(e);
                Assert.True(Run(export));
                var import = new FarmImport(b);
                import.GetSettings().FileLocation = @"\\server\share";
                import.GetSettings().FileLocationCredentials = new System.Net.NetworkCredential("user", "password", "domain");
                import.GetSettings().RootObject = Find(b, TestFarm.Target);
                import.ErrorEventHandler += (o, e) => errors.Add(e);
                Assert.True(Run(import));
                Assert.Equal("FatalError,FatalError", string.Join(",", errors.Select(e => e.ErrorType)));
            }
        }

        [Fact]
        public void RootToRootImportRemovesEveryChildWeb()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                // Exports the whole source root web.
                var folder = Export(b, new[] { b.GetExportItem(Find(b, TestFarm.Source)) });
                var package = File.ReadAllBytes(Path.Combine(folder, "aspe_exported_data.cmp"));
                var site = Child(b, Child(b, Child(b, b.GetRoot(), "WSS"), "SharePoint - 80"), TestFarm.Target);
                // Twice into the target's root web as a subweb, then over the whole target site.
                foreach (var root in new[] { Find(b, TestFarm.Target), Find(b, TestFarm.Target), site })
                {
                    // The package is written back before each import because an import leaves the
                    // folder empty.
                    File.WriteAllBytes(Path.Combine(folder, "aspe_exported_data.cmp"), package);
                    var import = new FarmImport(b);
                    import.GetSettings().FileLocation = folder;
                    import.GetSettings().RootObject = root;
                    var errors = new List<DeploymentErrorEventArgs>();
                    import.ErrorEventHandler += (o, e) => errors.Add(e);
                    Assert.True(Run(import));
                    Assert.Empty(errors);
                }
                // After the final import over the whole target site, farm.xml must show a single
                // Web under that site, so the subwebs added by the first two imports are gone.
                var farm = System.Xml.Linq.XDocument.Load(Path.Combine(Farm.Folder, "farm.xml"));
                Assert.Single(farm.Descendants("Site").Single(e => (string)e.Attribute("Url") == TestFarm.Target).Descendants("Web"));
                Directory.Delete(folder, true);
            }
        }
    }

    [Collection(TestFarm.Collection)]
    public class BrowseAndSearchTests
    {
        /// <summary>
        /// Reuses the path lookup from SharepointTests.
        /// </summary>
        static FarmItem Find(FarmBrowser b, string site, params string[] path) => SharepointTests.Find(b, site, path);

        [Fact]
        public void FindsFilesAndFoldersThatAreNoList()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                Assert.True(b.IsSiteContainObject(Find(b, TestFarm.Source).Uri, "/sites/source/Shared Documents/Archive"));
                Assert.True(b.IsSiteContainObject(Find(b, TestFarm.Root).Uri, "/Shared Documents/root.txt"));
                Assert.False(b.IsSiteContainObject(Find(b, TestFarm.Root).Uri, "/Shared Documents/missing.txt"));
            }
        }

        [Fact]
        public void ExportsItemsOfTheRootSiteCollectionByTheirUrls()
        {
            using (var b = FarmBrowserFactory.CreateLocalFarmBrowser())
            {
                // ObjectUrl is server-relative: root collection items carry no site prefix, while
                // source items start with /sites/source.
                Assert.Equal("/Shared Documents/root.txt", b.GetExportItem(Find(b, TestFarm.Root, "Documents", "root.txt")).ObjectUrl);
                Assert.Equal("/Lists/Tasks/1_.000", b.GetExportItem(Find(b, TestFarm.Root, "Tasks", "1_.000")).ObjectUrl);
                Assert.Equal("/sites/source/Shared Documents/report.txt", b.GetExportItem(Find(b, TestFarm.Source, "Documents", "report.txt")).ObjectUrl);
            }
        }

        [Fact]
        public void EnumeratesASearchAgainFromItsFirstPage()
        {
            var list = new SPSite(TestFarm.Source).RootWeb.GetList("/sites/source/Shared Documents");
            // RowLimit 1 makes each page hold a single item.
            var search = new SPListSearch(list, new SPQuery { RowLimit = 1 });
            Assert.Equal("report.txt", search.First().Single().Name);
            // Enumerating a second time must start again at the first page and give the three
            // pages in library order.
            Assert.Equal(new[] { "report.txt", "Archive", "Empty" }, search.Select(page => page.Single().Name));
        }
    }
}
