// Stand-in of the SharePoint Server object model (Microsoft.SharePoint.dll, which no package
// registry serves): only the types and members the SharePoint layer (010) calls, written from
// those calls. The farm lives in plain files under one folder: farm.xml describes it (web
// services, web applications, content databases, site collections, webs, lists, folders, items
// with their versions and attachments; a content database directly under the farm is one attached
// to no web application) and every Content attribute names a file, relative to that folder, that
// holds the bytes. The folder is the value "dsn" of the registry key
// HKLM\SOFTWARE\Microsoft\Shared Tools\Web Server Extensions\<n.n>\Secure\ConfigDB, the value the
// layer reads to open the local farm (see README).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;

namespace Microsoft.SharePoint
{
    /// <summary>Reading the farm file: attributes, ids and the URLs of its elements.</summary>
    internal static class X
    {
        internal const StringComparison OIC = StringComparison.OrdinalIgnoreCase;

        internal static string A(this XElement e, string name) => (string)e.Attribute(name);
        internal static Guid Id(this XElement e) => e.Attribute("Id") == null ? Guid.Empty : Guid.Parse(e.A("Id"));
        internal static bool Flag(this XElement e, string name, bool byDefault) => e.Attribute(name) == null ? byDefault : (bool)e.Attribute(name);
        internal static SPFarm Farm(this XElement e) => e.Document.Annotation<SPFarm>();
        internal static string Join(string a, string b) => a.TrimEnd('/') + "/" + b;
        static string Trim(string url) => url.Length > 1 ? url.TrimEnd('/') : url;

        /// <summary>Server-relative URL of a site, web, list, folder, item, attachment or file.</summary>
        internal static string Url(this XElement e)
        {
            switch (e.Name.LocalName)
            {
                case "Site": return Trim(Uri.UnescapeDataString(new Uri(e.A("Url")).AbsolutePath));
                case "Web": return e.Parent.Name == "Site" ? e.Parent.Url() : Join(e.Parent.Url(), e.A("Name"));
                case "List": return Join(e.Parent.Url(), e.A("Url"));
                case "Attachment": return Join(e.Parent.Ancestors("List").First().Url(), "Attachments/" + e.Parent.Id() + "/" + e.A("Name"));
                default: return Join(e.Parent.Url(), e.A("Name"));
            }
        }

        /// <summary>URL relative to the web that holds the element.</summary>
        internal static string Rel(this XElement e) => e.Url().Substring(e.Ancestors("Web").First().Url().TrimEnd('/').Length).TrimStart('/');

        /// <summary>An absolute, server-relative or web-relative URL as a server-relative one.</summary>
        internal static string Norm(XElement web, string url)
        {
            url = url.Replace('\\', '/');
            if (url.Contains("://")) url = Uri.UnescapeDataString(new Uri(url).AbsolutePath);
            else if (!url.StartsWith("/")) url = Join(web.Url(), url);
            return Trim(url);
        }

        internal static bool Under(string url, string prefix)
        {
            url = url.TrimEnd('/');
            prefix = prefix.TrimEnd('/');
            return url.Equals(prefix, OIC) || url.StartsWith(prefix + "/", OIC);
        }

        /// <summary>The list, folder, item, attachment or file of this web at the URL, or null.</summary>
        internal static XElement Find(XElement web, string url)
        {
            url = Norm(web, url);
            return web.Descendants().FirstOrDefault(e => e.Name != "Version" && e.Name != "Web"
                && e.Ancestors("Web").First() == web && e.Url().Equals(url, OIC));
        }

        internal static void Remove(XElement e)
        {
            var farm = e.Farm();
            e.Remove();
            farm.Save();
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone { Default }

    public class SPPersistedObject
    {
        internal readonly XElement E;
        internal SPPersistedObject(XElement e) { E = e; }
        public string Name => E.A("Name") ?? "";
        public string DisplayName => E.A("DisplayName") ?? Name;
        public Guid Id => E.Id();
        public SPFarm Farm => E.Farm();
    }

    public class SPFarm : SPPersistedObject
    {
        static SPFarm Current;
        readonly string Folder;

        SPFarm(string folder) : base(XDocument.Load(Path.Combine(folder, "farm.xml")).Root)
        {
            Folder = folder;
            E.Document.AddAnnotation(this);
        }

        /// <summary>The farm this process opened, else the one the registry names; null if none.</summary>
        public static SPFarm Local
        {
            get
            {
                if (Current == null)
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions"))
                    {
                        var dsn = key?.GetSubKeyNames().Select(n => key.OpenSubKey(n + @"\Secure\ConfigDB")?.GetValue("dsn") as string).FirstOrDefault(v => v != null);
                        if (dsn != null) Open(dsn);
                    }
                return Current;
            }
        }

        /// <summary>Opens the farm kept in the folder the connection string names.</summary>
        public static SPFarm Open(string connectionString)
        {
            lock (typeof(SPFarm))
                if (Current == null || Current.Folder != connectionString)
                    Current = new SPFarm(connectionString);
            return Current;
        }

        /// <summary>The administrators are read from the file at each check, as a live group would be.</summary>
        public bool CurrentUserIsAdministrator() =>
            (XDocument.Load(Path.Combine(Folder, "farm.xml")).Root.A("Administrators") ?? "").Split(',')
                .Any(u => u.Trim().Equals(Environment.UserName, X.OIC));

        public Version BuildVersion => new Version(E.A("BuildVersion"));
        public SPServiceCollection Services => new SPServiceCollection(E);

        internal string ContentPath(string content) => Path.Combine(Folder, content);
        internal void Save() { lock (this) E.Document.Save(Path.Combine(Folder, "farm.xml")); }
    }

    public class SPServiceCollection : IEnumerable<SPService>
    {
        readonly XElement Farm;
        internal SPServiceCollection(XElement farm) { Farm = farm; }
        public TValue GetValue<TValue>(string name) where TValue : SPService => this.OfType<TValue>().FirstOrDefault(s => s.Name.Equals(name ?? "", X.OIC));
        public IEnumerator<SPService> GetEnumerator() => Farm.Elements().Where(e => e.Name.LocalName.EndsWith("Service"))
            .Select(e => e.Name == "WebService" ? new SPWebService(e) : new SPService(e)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPService : SPPersistedObject { internal SPService(XElement e) : base(e) { } }

    public class SPWebService : SPService
    {
        internal SPWebService(XElement e) : base(e) { }
        public SPWebApplicationCollection WebApplications => new SPWebApplicationCollection(E.Elements("WebApplication").Select(e => new SPWebApplication(e)).ToList());
    }

    public class SPWebServiceCollection : IEnumerable<SPWebService>
    {
        readonly SPFarm Farm;
        public SPWebServiceCollection(SPFarm farm) { Farm = farm; }
        public IEnumerator<SPWebService> GetEnumerator() => Farm.Services.OfType<SPWebService>().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPWebApplicationCollection : IEnumerable<SPWebApplication>
    {
        readonly List<SPWebApplication> L;
        internal SPWebApplicationCollection(List<SPWebApplication> l) { L = l; }
        public int Count => L.Count;
        public IEnumerator<SPWebApplication> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPWebApplication : SPPersistedObject
    {
        internal SPWebApplication(XElement e) : base(e) { }

        /// <summary>The web application of the local farm that serves the URL's host and port.</summary>
        public static SPWebApplication Lookup(Uri requestUri) => SPFarm.Local.E.Descendants("WebApplication")
            .Where(e => new Uri(e.A("Url")).GetLeftPart(UriPartial.Authority).Equals(requestUri.GetLeftPart(UriPartial.Authority), X.OIC))
            .Select(e => new SPWebApplication(e)).FirstOrDefault();

        public Uri GetResponseUri(SPUrlZone zone) => new Uri(E.A("Url"));
        public SPSiteCollection Sites => new SPSiteCollection(E.Descendants("Site"));
        public SPContentDatabaseCollection ContentDatabases => new SPContentDatabaseCollection(E);
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        readonly List<XElement> L;
        internal SPSiteCollection(IEnumerable<XElement> sites) { L = sites.ToList(); }
        public int Count => L.Count;
        public SPSite this[string url] => new SPSite(L.FirstOrDefault(s => s.A("Url").TrimEnd('/').Equals(url.TrimEnd('/'), X.OIC))
            ?? throw new ArgumentException("No site collection at " + url));
        public IEnumerator<SPSite> GetEnumerator() => L.Select(s => new SPSite(s)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPContentDatabaseCollection
    {
        readonly XElement Application;
        internal SPContentDatabaseCollection(XElement application) { Application = application; }

        /// <summary>Attaches the farm's database of that name on that server to the web application.</summary>
        public SPContentDatabase Add(string databaseServer, string databaseName, string databaseUsername, string databasePassword, int warningSiteCount, int maximumSiteCount, int status)
        {
            var database = SPContentDatabase.Find(Application.Document.Root, databaseServer, databaseName);
            database.Remove();
            Application.Add(database);
            Application.Farm().Save();
            return new SPContentDatabase(database);
        }

        /// <summary>Detaches the database: it stays in the farm's files, under no web application.</summary>
        public void Delete(Guid id)
        {
            var database = Application.Elements("ContentDatabase").First(e => e.Id() == id);
            database.Remove();
            Application.Document.Root.Add(database);
            Application.Document.Root.Farm().Save();
        }
    }

    public class SPContentDatabase : SPPersistedObject
    {
        internal SPContentDatabase(XElement e) : base(e) { }
        public SPSiteCollection Sites => new SPSiteCollection(E.Elements("Site"));
        public SPDatabaseServiceInstance ServiceInstance => new SPDatabaseServiceInstance(E);

        /// <summary>Opens a database of the farm's files, attached or not, by the data source and catalog.</summary>
        public static SPContentDatabase CreateUnattachedContentDatabase(SqlConnectionStringBuilder connectionString) =>
            new SPContentDatabase(Find(SPFarm.Local.E, connectionString.DataSource, connectionString.InitialCatalog));

        internal static XElement Find(XElement farm, string dataSource, string name) => farm.Descendants("ContentDatabase")
            .FirstOrDefault(e => e.A("Name").Equals(name, X.OIC) && new SPDatabaseServiceInstance(e).DataSource.Equals(dataSource, X.OIC))
            ?? throw new ArgumentException("No content database " + name + " on " + dataSource);
    }

    public class SPDatabaseServiceInstance
    {
        readonly XElement Database;
        internal SPDatabaseServiceInstance(XElement database) { Database = database; }
        public string Instance => Database.A("Instance") ?? "";
        public SPServer Server => new SPServer(Database.A("Server"));
        internal string DataSource => Instance == "" || Instance.Equals("MSSQLSERVER", X.OIC) ? Server.Address : Server.Address + "\\" + Instance;
    }

    public class SPServer
    {
        internal SPServer(string address) { Address = address; }
        public string Address { get; }
    }
}

namespace Microsoft.SharePoint.Upgrade
{
    public class SPUpgradeException : Exception { }
}
