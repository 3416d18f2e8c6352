using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;

namespace Zenbevel.Sharepoint.Tests
{
    /// <summary>
    /// Writes a small farm for the SharePoint stand-in into a temporary folder and names it in the
    /// registry (ConfigDB dsn), which is where the local farm is opened from. The farm is opened
    /// once per process, so use one instance per test run (a class or collection fixture).
    /// http://localhost/sites/source holds the library "Shared Documents" (report.txt in versions
    /// 1.0 and 2.0, the folders Archive with old.txt, and Empty) and the list "Lists/Tasks" (an item
    /// with the attachment notes.txt); http://localhost/sites/target is an empty site; the root site
    /// collection http://localhost holds the library "Shared Documents" (root.txt) and the list
    /// "Lists/Tasks" (an item).
    /// </summary>
    public sealed class TestFarm : IDisposable
    {
        public const string FarmName = "TestFarm", Source = "http://localhost/sites/source", Target = "http://localhost/sites/target", Root = "http://localhost";
        public const string Collection = "Farm";
        const string Key = @"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\14.0";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "farm-" + Guid.NewGuid());

        public TestFarm()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "content"));
            new XElement("Farm", new XAttribute("Name", FarmName), new XAttribute("BuildVersion", "14.0.7015.1000"), new XAttribute("Administrators", Environment.UserName),
                new XElement("WebService", new XAttribute("Name", "WSS"),
                    new XElement("WebApplication", new XAttribute("Name", "SharePoint - 80"), new XAttribute("Url", "http://localhost/"),
                        new XElement("ContentDatabase", Id(), new XAttribute("Name", "WSS_Content"), new XAttribute("Server", "localhost"),
                            Site(Source,
                                new XElement("List", Id(), new XAttribute("Title", "Documents"), new XAttribute("Url", "Shared Documents"), new XAttribute("BaseType", "DocumentLibrary"),
                                    Item("report.txt", "report 1.0", "report 2.0"),
                                    new XElement("Folder", Id(), new XAttribute("Name", "Archive"), Item("old.txt", "old 1.0")),
                                    new XElement("Folder", Id(), new XAttribute("Name", "Empty"))),
                                new XElement("List", Id(), new XAttribute("Title", "Tasks"), new XAttribute("Url", "Lists/Tasks"),
                                    new XElement("Item", Id(), new XAttribute("Name", "1_.000"), new XAttribute("Title", "Task one"),
                                        new XElement("Attachment", Id(), new XAttribute("Name", "notes.txt"), Content("notes"))))),
                            Site(Root,
                                new XElement("List", Id(), new XAttribute("Title", "Documents"), new XAttribute("Url", "Shared Documents"), new XAttribute("BaseType", "DocumentLibrary"), Item("root.txt", "root 1.0")),
                                new XElement("List", Id(), new XAttribute("Title", "Tasks"), new XAttribute("Url", "Lists/Tasks"),
                                    new XElement("Item", Id(), new XAttribute("Name", "1_.000"), new XAttribute("Title", "Root task")))),
                            Site(Target))))).Save(Path.Combine(Folder, "farm.xml"));
            using (var key = Registry.LocalMachine.CreateSubKey(Key + @"\Secure\ConfigDB"))
                key.SetValue("dsn", Folder);
        }

        /// <summary>Sets the farm administrators (comma-separated user names) in the farm file.</summary>
        public void SetAdministrators(string users)
        {
            var farm = XDocument.Load(Path.Combine(Folder, "farm.xml"));
            farm.Root.SetAttributeValue("Administrators", users);
            farm.Save(Path.Combine(Folder, "farm.xml"));
        }

        static XAttribute Id() => new XAttribute("Id", Guid.NewGuid());

        static XElement Site(string url, params object[] lists) => new XElement("Site", Id(), new XAttribute("Url", url),
            new XElement("Web", Id(), new XAttribute("WebTemplate", "STS"), new XAttribute("Configuration", 0), lists));

        /// <summary>A document with one version (1.0, 2.0, ...) per content.</summary>
        XElement Item(string name, params string[] versions)
        {
            var item = new XElement("Item", Id(), new XAttribute("Name", name));
            for (int i = 0; i < versions.Length; i++)
                item.Add(new XElement("Version", new XAttribute("Id", (i + 1) * 512), Content(versions[i])));
            return item;
        }

        XAttribute Content(string text)
        {
            var name = "content/" + Guid.NewGuid() + ".txt";
            File.WriteAllText(Path.Combine(Folder, name), text);
            return new XAttribute("Content", name);
        }

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Directory.Delete(Folder, true);
        }
    }

    /// <summary>
    /// The test classes share one farm: the layer opens the local farm once per process.
    /// </summary>
    [Xunit.CollectionDefinition(TestFarm.Collection)]
    public class TestFarmCollection : Xunit.ICollectionFixture<TestFarm> { }
}
