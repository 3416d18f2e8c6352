// Stand-in of the SharePoint Server object model (Microsoft.SharePoint.dll, which no package
// registry serves): only the types and members the SharePoint layer (Zenbevel.Sharepoint) calls, written from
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
    internal static class FarmXml
    {
        internal const StringComparison IgnoreCase = StringComparison.OrdinalIgnoreCase;

        internal static string AttributeValue(this XElement element, string name) => (string)element.Attribute(name);
        internal static Guid Id(this XElement element) => element.Attribute("Id") == null ? Guid.Empty : Guid.Parse(element.AttributeValue("Id"));
        internal static bool Flag(this XElement element, string name, bool byDefault) => element.Attribute(name) == null ? byDefault : (bool)element.Attribute(name);
        internal static SPFarm Farm(this XElement element) => element.Document.Annotation<SPFarm>();
        internal static string Join(string parentUrl, string relativeUrl) => parentUrl.TrimEnd('/') + "/" + relativeUrl;
        static string Trim(string url) => url.Length > 1 ? url.TrimEnd('/') : url;

        /// <summary>Server-relative URL of a site, web, list, folder, item, attachment or file.</summary>
        internal static string Url(this XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "Site": return Trim(Uri.UnescapeDataString(new Uri(element.AttributeValue("Url")).AbsolutePath));
                case "Web": return element.Parent.Name == "Site" ? element.Parent.Url() : Join(element.Parent.Url(), element.AttributeValue("Name"));
                case "List": return Join(element.Parent.Url(), element.AttributeValue("Url"));
                case "Attachment": return Join(element.Parent.Ancestors("List").First().Url(), "Attachments/" + element.Parent.Id() + "/" + element.AttributeValue("Name"));
                default: return Join(element.Parent.Url(), element.AttributeValue("Name"));
            }
        }

        /// <summary>URL relative to the web that holds the element.</summary>
        internal static string WebRelativeUrl(this XElement element) => element.Url().Substring(element.Ancestors("Web").First().Url().TrimEnd('/').Length).TrimStart('/');

        /// <summary>An absolute, server-relative or web-relative URL as a server-relative one.</summary>
        internal static string ToServerRelativeUrl(XElement web, string url)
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
            return url.Equals(prefix, IgnoreCase) || url.StartsWith(prefix + "/", IgnoreCase);
        }

        /// <summary>The list, folder, item, attachment or file of this web at the URL, or null.</summary>
        internal static XElement Find(XElement web, string url)
        {
            url = ToServerRelativeUrl(web, url);
            return web.Descendants().FirstOrDefault(element => element.Name != "Version" && element.Name != "Web"
                && element.Ancestors("Web").First() == web && element.Url().Equals(url, IgnoreCase));
        }

        internal static void Remove(XElement element)
        {
            var farm = element.Farm();
            element.Remove();
            farm.Save();
        }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone { Default }

    public class SPPersistedObject
    {
        internal readonly XElement Element;
        internal SPPersistedObject(XElement element) { Element = element; }
        public string Name => Element.AttributeValue("Name") ?? "";
        public string DisplayName => Element.AttributeValue("DisplayName") ?? Name;
        public Guid Id => Element.Id();
    }

    public class SPFarm : SPPersistedObject
    {
        static SPFarm Current;
        readonly string Folder;

        SPFarm(string folder) : base(XDocument.Load(Path.Combine(folder, "farm.xml")).Root)
        {
            Folder = folder;
            Element.Document.AddAnnotation(this);
        }

        /// <summary>The farm this process opened, else the one the registry names; null if none.</summary>
        public static SPFarm Local
        {
            get
            {
                if (Current == null)
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Shared Tools\Web Server Extensions"))
                    {
                        var dataSourceName = key?.GetSubKeyNames().Select(version => key.OpenSubKey(version + @"\Secure\ConfigDB")?.GetValue("dsn") as string).FirstOrDefault(value => value != null);
                        if (dataSourceName != null) Open(dataSourceName);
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
            (XDocument.Load(Path.Combine(Folder, "farm.xml")).Root.AttributeValue("Administrators") ?? "").Split(',')
                .Any(user => user.Trim().Equals(Environment.UserName, FarmXml.IgnoreCase));

        public Version BuildVersion => new Version(Element.AttributeValue("BuildVersion"));
        public SPServiceCollection Services => new SPServiceCollection(Element);

        internal string ContentPath(string content) => Path.Combine(Folder, content);
        internal void Save() { lock (this) Element.Document.Save(Path.Combine(Folder, "farm.xml")); }
    }

    public class SPServiceCollection : IEnumerable<SPService>
    {
        readonly XElement Farm;
        internal SPServiceCollection(XElement farm) { Farm = farm; }
        public TValue GetValue<TValue>(string name) where TValue : SPService => this.OfType<TValue>().FirstOrDefault(service => service.Name.Equals(name ?? "", FarmXml.IgnoreCase));
        public IEnumerator<SPService> GetEnumerator() => Farm.Elements().Where(element => element.Name.LocalName.EndsWith("Service"))
            .Select(service => service.Name == "WebService" ? new SPWebService(service) : new SPService(service)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPService : SPPersistedObject { internal SPService(XElement element) : base(element) { } }

    public class SPWebService : SPService
    {
        internal SPWebService(XElement element) : base(element) { }
        public SPWebApplicationCollection WebApplications => new SPWebApplicationCollection(Element.Elements("WebApplication").Select(application => new SPWebApplication(application)).ToList());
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
        readonly List<SPWebApplication> Applications;
        internal SPWebApplicationCollection(List<SPWebApplication> applications) { Applications = applications; }
        public int Count => Applications.Count;
        public IEnumerator<SPWebApplication> GetEnumerator() => Applications.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPWebApplication : SPPersistedObject
    {
        internal SPWebApplication(XElement element) : base(element) { }

        /// <summary>The web application of the local farm that serves the URL's host and port.</summary>
        public static SPWebApplication Lookup(Uri requestUri) => SPFarm.Local.Element.Descendants("WebApplication")
            .Where(application => new Uri(application.AttributeValue("Url")).GetLeftPart(UriPartial.Authority).Equals(requestUri.GetLeftPart(UriPartial.Authority), FarmXml.IgnoreCase))
            .Select(application => new SPWebApplication(application)).FirstOrDefault();

        public Uri GetResponseUri(SPUrlZone zone) => new Uri(Element.AttributeValue("Url"));
        public SPSiteCollection Sites => new SPSiteCollection(Element.Descendants("Site"));
        public SPContentDatabaseCollection ContentDatabases => new SPContentDatabaseCollection(Element);
    }

    public class SPSiteCollection : IEnumerable<SPSite>
    {
        readonly List<XElement> Sites;
        internal SPSiteCollection(IEnumerable<XElement> sites) { Sites = sites.ToList(); }
        public int Count => Sites.Count;
        public SPSite this[string url] => new SPSite(Sites.FirstOrDefault(site => site.AttributeValue("Url").TrimEnd('/').Equals(url.TrimEnd('/'), FarmXml.IgnoreCase))
            ?? throw new ArgumentException("No site collection at " + url));
        public IEnumerator<SPSite> GetEnumerator() => Sites.Select(site => new SPSite(site)).GetEnumerator();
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
            var database = Application.Elements("ContentDatabase").First(candidate => candidate.Id() == id);
            database.Remove();
            Application.Document.Root.Add(database);
            Application.Document.Root.Farm().Save();
        }
    }

    public class SPContentDatabase : SPPersistedObject
    {
        internal SPContentDatabase(XElement element) : base(element) { }
        public SPFarm Farm => Element.Farm();
        public SPSiteCollection Sites => new SPSiteCollection(Element.Elements("Site"));
        public SPDatabaseServiceInstance ServiceInstance => new SPDatabaseServiceInstance(Element);

        /// <summary>Opens a database of the farm's files, attached or not, by the data source and catalog.</summary>
        public static SPContentDatabase CreateUnattachedContentDatabase(SqlConnectionStringBuilder connectionString) =>
            new SPContentDatabase(Find(SPFarm.Local.Element, connectionString.DataSource, connectionString.InitialCatalog));

        internal static XElement Find(XElement farm, string dataSource, string name) => farm.Descendants("ContentDatabase")
            .FirstOrDefault(database => database.AttributeValue("Name").Equals(name, FarmXml.IgnoreCase) && new SPDatabaseServiceInstance(database).DataSource.Equals(dataSource, FarmXml.IgnoreCase))
            ?? throw new ArgumentException("No content database " + name + " on " + dataSource);
    }

    public class SPDatabaseServiceInstance
    {
        readonly XElement Database;
        internal SPDatabaseServiceInstance(XElement database) { Database = database; }
        public string Instance => Database.AttributeValue("Instance") ?? "";
        public SPServer Server => new SPServer(Database.AttributeValue("Server"));
        internal string DataSource => Instance == "" || Instance.Equals("MSSQLSERVER", FarmXml.IgnoreCase) ? Server.Address : Server.Address + "\\" + Instance;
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
