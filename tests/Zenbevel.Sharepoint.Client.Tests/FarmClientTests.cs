/*
 * Tests the client-side farm layer by running one chain of farm jobs through a local farm and
 * through a remote farm reached over net.tcp. The chain browses, searches with and without
 * streams, downloads an attachment, exports a list to a temp folder and imports that folder into
 * the target site. The TestFarm fixture comes in through the constructor; one test changes its
 * administrators and restores them in a finally block. HeldSearchBrowser wraps a local browser so
 * a search stays open until Finish is set. That lets the search tests check results that arrive
 * while a search still runs, and errors raised after a reader starts waiting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using Zenbevel.Exceptions.Agent;
using Zenbevel.Sharepoint.Tests;
using Zenbevel.Sharepoint.Wcf;
using Zenbevel.Wcf;

namespace Zenbevel.Sharepoint.Client.Tests
{
    /// <summary>
    /// xUnit builds one TestFarm for this class and hands it to the constructor.
    /// </summary>
    public class FarmClientTests : IClassFixture<TestFarm>
    {
        /// <summary>A loopback port that no listener holds now.</summary>
        static int FreePort()
        {
            // Port 0 makes the OS choose a free port; the listener is stopped before returning, so
            // the caller's host can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        readonly TestFarm TheFarm;
        public FarmClientTests(TestFarm farm) { TheFarm = farm; }

        /// <summary>
        /// Single throws when no child, or more than one child, has the name, so a missing or
        /// duplicated fixture object fails the test at this step.
        /// </summary>
        static FarmObject Child(FarmBrowser b, FarmObject parent, string name) => b.GetChildren(parent).Single(o => o.Name == name);

        /// <summary>The root web of the site, then the named objects below it.</summary>
        static FarmObject Find(FarmBrowser b, string site, params string[] path) =>
            path.Aggregate(Child(b, Child(b, Child(b, Child(b, b.GetRoot(), "WSS"), "SharePoint - 80"), site), "Root Site"), (parent, name) => Child(b, parent, name));

        /// <summary>
        /// Disposes the stream once all of its text has been read.
        /// </summary>
        static string Read(Stream stream) { using (stream) return new StreamReader(stream).ReadToEnd(); }

        static void WaitUntil(Func<bool> finished)
        {
            // Polls every 100 ms and fails once i reaches 600, so a job gets about 60 seconds to
            // finish.
            for (int i = 0; !finished(); i++) { Assert.True(i < 600); Thread.Sleep(100); }
        }

        /// <summary>Each farm job through a client farm; the list is exported and imported into the target site.</summary>
        static void RunFarmJobs(Farm farm, string list)
        {
            // Every job below locates its objects through this one browser.
            using (FarmBrowser b = farm.GetBrowser())
            {
                Assert.Equal(TestFarm.FarmName, b.GetRoot().Name);
                // 14 is the major part of the BuildVersion the fixture writes.
                Assert.Equal(14, b.GetVersion().Major);
                var web = Find(b, TestFarm.Source);
                Assert.Equal(FarmObject.ObjectType.Web, web.FarmObjectType);
                var report = Find(b, TestFarm.Source, "Documents", "report.txt");
                Assert.Equal("Documents", b.GetParent(report).Name);
                // WSS_Content is the content database named in the fixture.
                Assert.Equal("WSS_Content", b.GetDetails(report).Location.Database);
                // old.txt lies in the Archive folder, so the check has to look below the library's
                // top level.
                Assert.True(b.IsSiteContainObject(web, "/sites/source/Shared Documents/Archive/old.txt"));

                // Searching for "report" is expected to yield the two versions of report.txt, 1.0
                // then 2.0.
                using (SearchTask search = farm.Search(web, new List<string> { "report" }))
                    Assert.Equal(new[] { "1.0", "2.0" }, search.ReadResults(16, TimeSpan.FromMinutes(1)).Select(r => r.Item.Name));
                using (StreamSearchTask search = farm.SearchStreams(web, new List<string> { "notes" }))
                using (StreamSearchChannel channel = search.CreateChannel())
                {
                    // The first result carries the contents of the notes.txt attachment.
                    using (StreamSearchResult result = channel.ReadNext())
                        Assert.Equal("notes", Read(result.Stream));
                    // A result whose Item is null marks the end of the stream search.
                    using (StreamSearchResult end = channel.ReadNext())
                        Assert.Null(end.Item);
                }
                using (AttachementsDownloader downloader = farm.GetAttachementsDownloader())
                    Assert.Equal("notes", Read(downloader.GetFileStream(new AttachementStreamRequest { FileObject = Find(b, TestFarm.Source, "Tasks", "1_.000", "notes.txt") }).Stream));

                // A folder named by a new GUID keeps each run's package apart.
                string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
                using (SiteCollectionExporter exporter = farm.GetExporter())
                {
                    var settings = exporter.GetSettings();
                    settings.FileLocation = folder;
                    // The chosen list is turned into an export object and passed through
                    // GetSuportedObjects before it goes into the settings.
                    settings.ExportObjects = exporter.GetSuportedObjects(new List<ExportObject> { exporter.GetExportObject(Find(b, TestFarm.Source, list)) });
                    exporter.SetSettings(settings);
                    // Start returns before the export ends, so completion is polled through
                    // IsFinished.
                    exporter.Start();
                    WaitUntil(exporter.IsFinished);
                    Assert.Empty(exporter.GetAllExportErrors());
                    Assert.Equal(DeploymentStatusType.Completed, exporter.GetLastStatus().Status);
                }
                // The export is expected to write its package under this fixed file name.
                Assert.True(File.Exists(Path.Combine(folder, "aspe_exported_data.cmp")));

                // The import reads the package from the folder the export wrote, so the export
                // must have finished first.
                using (SiteCollectionImporter importer = farm.GetImporter())
                {
                    var settings = importer.GetSettings();
                    settings.FileLocation = folder;
                    settings.RootObject = Find(b, TestFarm.Target);
                    importer.SetSettings(settings);
                    importer.Start();
                    WaitUntil(importer.IsFinished);
                    Assert.Empty(importer.GetAllImportErrors());
                }
                // The imported list should now be a child of the target's root web.
                Assert.Contains(b.GetChildren(Find(b, TestFarm.Target)), o => o.Name == list);
            }
        }

        [Fact]
        public void LocalFarmRunsEachFarmJob()
        {
            // OpenLocalFarm returns an id; after CloseFarm, GetFarm gives null for that id.
            Guid farmID = LocalFarmManager.OpenLocalFarm();
            RunFarmJobs(LocalFarmManager.GetFarm(farmID), "Documents");
            LocalFarmManager.CloseFarm(farmID);
            Assert.Null(LocalFarmManager.GetFarm(farmID));
        }

        [Fact]
        public void RemoteFarmRunsEachFarmJobThroughTheAgentServices()
        {
            // The GUID path segment gives each run its own endpoint address.
            int port = FreePort();
            // net.tcp: the export and import contracts need sessions, which Mono has only there.
            var address = new Uri("net.tcp://localhost:" + port + "/local/" + Guid.NewGuid() + "/");
            var host = new MultiServiceHost<AgentServicesHost>(address);
            int heartbeats = 0;
            // Interlocked is used because the handler can run on service threads while the test
            // reads the count.
            AgentServicesHost.ClientHeartbeatHandler onHeartbeat = sender => Interlocked.Increment(ref heartbeats);
            // The event is static, so the handler is removed in the finally block and cannot
            // outlive this test.
            AgentServicesHost.ClientHeartbeatEvent += onHeartbeat;
            host.Open();
            try
            {
                // Logs on as the current user with an empty password.
                using (AgentLogon logon = AgentLogonProvider.Logon(new WcfEndpoint(address, new NetworkCredential(Environment.UserName, "", ""))))
                {
                    // Mono's net.tcp listener now and then drops a connection that comes in while it closes
                    // another (a race in the runtime): after such a failure the jobs run once more.
                    for (int attempt = 1; ; attempt++)
                    {
                        try
                        {
                            using (Farm farm = AgentServicesProvider.GetFarm(logon))
                                RunFarmJobs(farm, "Tasks");
                            // After a success the loop ends; on a second failure the filter is
                            // false and the exception propagates.
                            break;
                        }
                        catch (Exception e) when (attempt == 1 && (e is IOException || e is System.ServiceModel.CommunicationException || e is TimeoutException)) { }
                    }
                    // At least one heartbeat should have reached the host while the jobs ran.
                    Assert.True(heartbeats > 0);

                    // With another administrator set, GetFarm must refuse the current user; the
                    // finally block restores the user so later tests can open the farm.
                    TheFarm.SetAdministrators("someone-else");
                    try { Assert.Throws<CannotOpenFarmCurrentUserIsNotSharepointAdministrator>(() => AgentServicesProvider.GetFarm(logon)); }
                    finally { TheFarm.SetAdministrators(Environment.UserName); }
                }
            }
            finally
            {
                AgentServicesHost.ClientHeartbeatEvent -= onHeartbeat;
                host.Close();
            }
        }

        /// <summary>The local farm's search: it yields its results, then waits for Finish, then fails if told to.</summary>
        sealed class HeldSearchBrowser : Zenbevel.Sharepoint.FarmBrowser
        {
            /// <summary>
            /// Opens a real local browser as soon as the object is created, which needs the current
            /// user to be a farm administrator.
            /// </summary>
            readonly Zenbevel.Sharepoint.FarmBrowser Inner = Zenbevel.Sharepoint.FarmBrowserFactory.CreateLocalFarmBrowser();
            public readonly ManualResetEvent Finish = new ManualResetEvent(false);
            public Exception Failure;

            /// <summary>
            /// The root's URI is what the search tasks below start from.
            /// </summary>
            public Zenbevel.Sharepoint.FarmItemUri Root => Inner.GetRoot().Uri;

            /// <summary>
            /// Runs the real search to the end, so every hit reaches sink first; then it blocks
            /// until Finish is set, and only then throws Failure if one was given.
            /// </summary>
            public void Search(Zenbevel.Sharepoint.FarmItemUri root, List<string> substrings, Action<Zenbevel.Sharepoint.FarmItem> sink, bool includeStreams)
            {
                Inner.Search(root, substrings, sink, includeStreams);
                Finish.WaitOne();
                if (Failure != null) throw Failure;
            }

            /// <summary>
            /// Setting Finish first releases a search still blocked in Search before the inner
            /// browser is disposed.
            /// </summary>
            public void Dispose() { Finish.Set(); Inner.Dispose(); }
            /// <summary>
            /// Members these tests do not use throw NotSupportedException, so any call to them
            /// shows up as an error.
            /// </summary>
            public Zenbevel.Sharepoint.FarmItem GetRoot() => throw new NotSupportedException();
            public Zenbevel.Sharepoint.FarmItem GetItem(Zenbevel.Sharepoint.FarmItemUri sought) => throw new NotSupportedException();
            public IEnumerable<Zenbevel.Sharepoint.FarmItem> GetChildren(Zenbevel.Sharepoint.FarmItemUri sought) => throw new NotSupportedException();
            public Zenbevel.Sharepoint.FarmItem GetParentItem(Zenbevel.Sharepoint.FarmItemUri child) => throw new NotSupportedException();
            public Zenbevel.Sharepoint.Deployment.FarmExportItemCollection GetExportItems(Zenbevel.Sharepoint.FarmItemCollection items) => throw new NotSupportedException();
            public Zenbevel.Sharepoint.Deployment.ExportItem GetExportItem(Zenbevel.Sharepoint.FarmItem exportItem) => throw new NotSupportedException();
            public Zenbevel.Sharepoint.FileItemStream GetFileItemStream(Zenbevel.Sharepoint.FarmItemUri sought) => throw new NotSupportedException();
            public Zenbevel.Sharepoint.FarmVersion GetVersion() => throw new NotSupportedException();
            public bool IsSiteContainObject(Zenbevel.Sharepoint.FarmItemUri webSiteObjectUri, string objectServerRelativeUrl) => throw new NotSupportedException();
        }

        [Fact]
        public void SearchReturnsWhatArrivedWithinTheQuantumWhileItRuns()
        {
            using (var browser = new HeldSearchBrowser())
            using (var search = new LocalSearchTask(browser, browser.Root, new List<string> { "report" }))
            {
                // Finish is set only on Dispose, so the search never ends while this read runs;
                // ReadResults must return what arrived within the 1-second quantum, and 30 seconds
                // guard against a hang.
                var read = Task.Run(() => search.ReadResults(16, TimeSpan.FromSeconds(1)));
                Assert.True(read.Wait(TimeSpan.FromSeconds(30)));
                Assert.NotEmpty(read.Result);
            }
        }

        [Fact]
        public void SearchThatFailsWhileAReaderWaitsReportsItsError()
        {
            // The reader starts with a 1-minute quantum; 500 ms later Finish is set and the search
            // throws.
            var failure = new InvalidOperationException("search failed");
            using (var browser = new HeldSearchBrowser { Failure = failure })
            using (var search = new LocalSearchTask(browser, browser.Root, new List<string> { "no such name" }))
            {
                var read = Task.Run(() => search.ReadResults(16, TimeSpan.FromMinutes(1)));
                Thread.Sleep(500);
                browser.Finish.Set();
                // Task.Wait wraps the failure in an AggregateException, and the inner exception
                // must be the very instance thrown.
                Assert.Same(failure, Assert.Throws<AggregateException>(() => read.Wait(TimeSpan.FromSeconds(30))).InnerException);
            }

            failure = new InvalidOperationException("stream search failed");
            using (var browser = new HeldSearchBrowser { Failure = failure })
            using (var search = new LocalStreamSearchTask(browser, browser.Root, new List<string> { "notes" }))
            using (StreamSearchChannel channel = search.CreateChannel())
            {
                // Finish is set before reading; the loop disposes each result until the end
                // marker, and the failure must reach ReadNext unwrapped.
                browser.Finish.Set();
                Assert.Same(failure, Assert.Throws<InvalidOperationException>(() => { for (StreamSearchResult r; (r = channel.ReadNext()).Item != null; ) r.Dispose(); }));
            }
        }

        [Fact]
        public void HeartbeatAnswersWithNoHandlerAndGoesOnAfterAFailedCall()
        {
            // A bare host with no handler must still answer the heartbeat call with the configured
            // number of seconds.
            var idle = new AgentServicesHost();
            Assert.Equal(AgentServicesHost.GetHeartbeatSeconds(), idle.EndGetSecondsToNextAliveRequest(idle.StartGetSecondsToNextAliveRequest()));

            int port = FreePort();
            var address = new Uri("net.tcp://localhost:" + port + "/local/" + Guid.NewGuid() + "/");
            var host = new MultiServiceHost<AgentServicesHost>(address);
            int heartbeats = 0;
            // The first heartbeat call fails on the agent's side.
            AgentServicesHost.ClientHeartbeatHandler onHeartbeat = sender => { if (Interlocked.Increment(ref heartbeats) == 1) throw new InvalidOperationException("heartbeat failed"); };
            AgentServicesHost.ClientHeartbeatEvent += onHeartbeat;
            host.Open();
            try
            {
                // Disposing the logon ends the heartbeats once two have arrived.
                using (new AgentLogon(new ClientChannelProvider(), new WcfEndpoint(address, new NetworkCredential(Environment.UserName, "", ""))))
                    WaitUntil(() => heartbeats > 1);
            }
            finally
            {
                AgentServicesHost.ClientHeartbeatEvent -= onHeartbeat;
                host.Close();
            }
        }
    }
}
