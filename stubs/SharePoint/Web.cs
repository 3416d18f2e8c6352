// Stand-in of the SharePoint Server object model: site collections, webs, lists, items, folders,
// files and versions over the farm file (see Farm.cs). A document is an Item of a document
// library; its Version elements hold its content, the last one being the current version.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public enum SPFileSystemObjectType { File, Folder }
    public enum SPBaseType { GenericList, DocumentLibrary }
    public enum SPListTemplateType { GenericList = 100, DocumentLibrary = 101 }
    public enum SPOpenBinaryOptions { SkipVirusScan }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>There is one account here, so the code runs as it is, at once.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode) { secureCode(); }
    }

    public class SPSite : IDisposable
    {
        internal readonly XElement E;
        internal SPSite(XElement e) { E = e; }

        /// <summary>Opens the site collection of the local farm that holds the URL.</summary>
        public SPSite(string requestUrl) : this(SPFarm.Local.E.Descendants("WebApplication").Descendants("Site").Where(s => X.Under(requestUrl, s.A("Url")))
            .OrderBy(s => s.A("Url").Length).Last()) { }

        public string Url => E.A("Url").TrimEnd('/');
        public string ServerRelativeUrl => E.Url();
        public SPWeb RootWeb => new SPWeb(E.Element("Web"));
        public SPContentDatabase ContentDatabase => new SPContentDatabase(E.Parent);
        public Guid ID => E.Id();
        public SPWebCollection AllWebs => new SPWebCollection(E.Descendants("Web"));
        public string MakeFullUrl(string strUrl) => new Uri(Url).GetLeftPart(UriPartial.Authority) + strUrl;

        /// <summary>Opens the web at the URL, or the deepest web above it.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            var url = X.Norm(E.Element("Web"), strUrl);
            return new SPWeb(E.Descendants("Web").Where(w => X.Under(url, w.Url())).OrderBy(w => w.Url().Length).Last());
        }

        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement E;
        internal SPWeb(XElement e) { E = e; }
        public string ServerRelativeUrl => E.Url();
        public string Url => Site.MakeFullUrl(ServerRelativeUrl);
        public Guid ID => E.Id();
        public string Name => E.A("Name") ?? "";
        public bool IsRootWeb => E.Parent.Name == "Site";
        public SPWeb ParentWeb => IsRootWeb ? null : new SPWeb(E.Parent);
        public SPSite Site => new SPSite(E.Ancestors("Site").First());
        public SPListCollection Lists => new SPListCollection(E.Elements("List"));
        public SPWebCollection Webs => new SPWebCollection(E.Elements("Web"));
        public string WebTemplate => E.A("WebTemplate");
        public short Configuration => short.Parse(E.A("Configuration") ?? "0");
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>Files kept at the web's root.</summary>
        public SPFileCollection Files => new SPFileCollection(E, E.Elements("File"));

        /// <summary>Folders at the web's root: the root folders of its lists.</summary>
        public SPFolderCollection Folders => new SPFolderCollection(E.Elements("List"));

        /// <summary>The list whose root folder is at the URL, or null.</summary>
        public SPList GetList(string strUrl) => E.Elements("List").Where(l => l.Url().Equals(X.Norm(E, strUrl), X.OIC)).Select(SPList.Of).FirstOrDefault();

        /// <summary>The file (a document or attachment), folder or list item at the URL, or null.</summary>
        public object GetObject(string strUrl)
        {
            var e = X.Find(E, strUrl);
            if (e == null) return null;
            if (e.Name == "List" || e.Name == "Folder") return new SPFolder(e);
            return e.Name == "Item" && SPList.Of(e.Ancestors("List").First()).BaseType == SPBaseType.GenericList ? (object)new SPListItem(e) : new SPFile(e);
        }

        public SPFile GetFile(string strUrl) => new SPFile(X.Find(E, strUrl) ?? throw new FileNotFoundException("No file at " + strUrl));
        public void Update() => E.Farm().Save();
        public void Delete() => X.Remove(E);
        public void Dispose() { }
    }

    public class SPWebCollection : IEnumerable<SPWeb>
    {
        readonly List<XElement> L;
        internal SPWebCollection(IEnumerable<XElement> webs) { L = webs.ToList(); }
        public int Count => L.Count;
        public SPWeb this[int index] => new SPWeb(L[index]);
        public string[] Names => L.Select(w => w.A("Name") ?? "").ToArray();
        public void Delete(string strWebUrl) => X.Remove(L.First(w => strWebUrl.Equals(w.A("Name"), X.OIC)));
        public IEnumerator<SPWeb> GetEnumerator() => L.Select(w => new SPWeb(w)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPList
    {
        internal readonly XElement E;
        internal SPList(XElement e) { E = e; }
        internal static SPList Of(XElement e) => e.A("BaseType") == "DocumentLibrary" ? new SPDocumentLibrary(e) : new SPList(e);

        public SPWeb ParentWeb => new SPWeb(E.Parent);
        public string ParentWebUrl => E.Parent.Url();
        public SPFolder RootFolder => new SPFolder(E);
        public Guid ID => E.Id();
        public string Title => E.A("Title");
        public SPBaseType BaseType => (SPBaseType)Enum.Parse(typeof(SPBaseType), E.A("BaseType") ?? "GenericList");
        public SPListTemplateType BaseTemplate => (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), BaseType.ToString());
        public bool EnableAttachments => E.Flag("EnableAttachments", BaseType == SPBaseType.GenericList);
        public bool EnableVersioning => E.Flag("EnableVersioning", false);
        public bool AllowDeletion { get => E.Flag("AllowDeletion", true); set => E.SetAttributeValue("AllowDeletion", value); }
        public int ItemCount => Rows(E, "RecursiveAll").Count();
        public SPListItemCollection Items => GetItems(new SPQuery { ViewAttributes = "Scope='Recursive'" });
        public void Update() => E.Farm().Save();
        public void Delete() => X.Remove(E);

        public SPListItem GetItemByUniqueId(Guid uniqueId) => new SPListItem(Rows(E, "RecursiveAll").FirstOrDefault(e => e.Id() == uniqueId)
            ?? throw new ArgumentException("No item " + uniqueId + " in the list " + Title));

        /// <summary>
        /// The rows of the query's folder (the list's root by default): its items and folders,
        /// with Scope Recursive every item below it, with RecursiveAll every item and folder below
        /// it; filtered by the CAML Where clause, one page of RowLimit rows (0: all) at a time.
        /// </summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            var scope = Regex.Match(query.ViewAttributes ?? "", "Scope=[\"'](\\w+)").Groups[1].Value;
            var where = string.IsNullOrEmpty(query.Query) ? null : XElement.Parse(query.Query);
            var rows = Rows(query.Folder?.E ?? E, scope).Where(r => where == null || Match(where, r)).ToList();
            var start = query.ListItemCollectionPosition?.Row ?? 0;
            var count = query.RowLimit == 0 ? rows.Count - start : (int)Math.Min(query.RowLimit, rows.Count - start);
            return new SPListItemCollection(rows.GetRange(start, count), start + count < rows.Count ? new SPListItemCollectionPosition(start + count) : null);
        }

        static IEnumerable<XElement> Rows(XElement folder, string scope) => scope == "Recursive" ? folder.Descendants("Item")
            : (scope == "RecursiveAll" ? folder.Descendants() : folder.Elements()).Where(e => e.Name == "Item" || e.Name == "Folder");

        static bool Match(XElement caml, XElement row)
        {
            var name = (string)caml.Element("FieldRef")?.Attribute("Name");
            var value = (string)caml.Element("Value");
            var field = name == null ? null : Field(row, name);
            switch (caml.Name.LocalName)
            {
                case "Where":
                case "And": return caml.Elements().All(c => Match(c, row));
                case "IsNotNull": return field != null;
                case "Eq": return string.Equals(field, value, X.OIC);
                case "Gt": return field != null && int.Parse(field) > int.Parse(value);
                case "Contains": return field != null && field.IndexOf(value, X.OIC) >= 0;
                default: throw new NotSupportedException("CAML element " + caml.Name);
            }
        }

        static string Field(XElement row, string name)
        {
            switch (name)
            {
                case "UniqueId": return row.Id().ToString("B");
                case "FileLeafRef": return row.A("Name");
                case "Attachments": return row.Elements("Attachment").Count().ToString();
                case "DocIcon": return row.Name == "Item" && row.Ancestors("List").First().A("BaseType") == "DocumentLibrary" ? Path.GetExtension(row.A("Name")).TrimStart('.') : null;
                default: return row.A(name);
            }
        }
    }

    public class SPDocumentLibrary : SPList { internal SPDocumentLibrary(XElement e) : base(e) { } }

    public class SPListCollection : IEnumerable<SPList>
    {
        readonly List<XElement> L;
        internal SPListCollection(IEnumerable<XElement> lists) { L = lists.ToList(); }
        public int Count => L.Count;
        public SPList this[int index] => SPList.Of(L[index]);
        public IEnumerator<SPList> GetEnumerator() => L.Select(SPList.Of).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPQuery
    {
        public string Query { get; set; }
        public string ViewAttributes { get; set; }
        public SPFolder Folder { get; set; }
        public uint RowLimit { get; set; }
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }

        /// <summary>Attachments are read as the items hold them, so this changes nothing here.</summary>
        public bool IncludeAttachmentVersion { get; set; }
    }

    /// <summary>Where the next page starts; a query's last page has none.</summary>
    public class SPListItemCollectionPosition
    {
        internal readonly int Row;
        internal SPListItemCollectionPosition(int row) { Row = row; }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        readonly List<XElement> L;

        internal SPListItemCollection(List<XElement> rows, SPListItemCollectionPosition next)
        {
            L = rows;
            ListItemCollectionPosition = next;
        }

        public int Count => L.Count;
        public SPListItem this[int index] => new SPListItem(L[index]);
        public SPListItemCollectionPosition ListItemCollectionPosition { get; }
        public IEnumerator<SPListItem> GetEnumerator() => L.Select(e => new SPListItem(e)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An Item (a document in a library) or a Folder.</summary>
    public class SPListItem
    {
        internal readonly XElement E;
        internal SPListItem(XElement e) { E = e; }
        public Guid UniqueId => E.Id();
        public string Name => E.A("Name");
        public string DisplayName => E.A("Title") ?? Path.GetFileNameWithoutExtension(Name);
        public string Url => E.Rel();
        public SPFileSystemObjectType FileSystemObjectType => E.Name == "Folder" ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File;
        public SPList ParentList => SPList.Of(E.Ancestors("List").First());
        public SPWeb Web => new SPWeb(E.Ancestors("Web").First());
        public SPFolder Folder => E.Name == "Folder" ? new SPFolder(E) : null;
        public SPFile File => E.Name == "Item" && ParentList.BaseType == SPBaseType.DocumentLibrary ? new SPFile(E) : null;
        public SPAttachmentCollection Attachments => new SPAttachmentCollection(E);
        public SPFieldCollection Fields => new SPFieldCollection(E.Ancestors("List").First());
        public SPListItemVersionCollection Versions => new SPListItemVersionCollection(E.Elements("Version"));
        public SPContentType ContentType => new SPContentType(E.A("ContentType") ?? (E.Name == "Folder" ? "Folder" : File != null ? "Document" : "Item"));

        /// <summary>A field: ServerUrl, or the item's attribute of that name (null if it has none).</summary>
        public object this[string fieldName] => fieldName == "ServerUrl" ? E.Url() : E.A(fieldName);

        public void Delete() => X.Remove(E);
    }

    public class SPFieldCollection
    {
        readonly XElement List;
        internal SPFieldCollection(XElement list) { List = list; }

        /// <summary>Generic lists have the Attachments field; other fields are the items' attributes.</summary>
        public bool ContainsField(string strName) => strName == "Attachments" ? SPList.Of(List).BaseType == SPBaseType.GenericList
            : List.Descendants("Item").Any(i => i.Attribute(strName) != null);
    }

    public class SPContentType
    {
        internal SPContentType(string name) { Name = name; }
        public string Name { get; }
    }

    public class SPAttachmentCollection : IEnumerable<string>
    {
        readonly XElement Item;
        internal SPAttachmentCollection(XElement item) { Item = item; }
        public string UrlPrefix => X.Join(Item.Ancestors("List").First().Url(), "Attachments/" + Item.Id() + "/");
        public int Count => Item.Elements("Attachment").Count();
        public IEnumerator<string> GetEnumerator() => Item.Elements("Attachment").Select(a => a.A("Name")).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A list's root folder, a Folder, or an item's attachment folder.</summary>
    public class SPFolder
    {
        internal readonly XElement E;
        internal SPFolder(XElement e) { E = e; }
        public string ServerRelativeUrl => E.Url();
        public string Url => E.Rel();
        public Guid ParentListId => E.AncestorsAndSelf("List").First().Id();
        public SPWeb ParentWeb => new SPWeb(E.Ancestors("Web").First());
        public void Delete() => X.Remove(E);
    }

    public class SPFolderCollection
    {
        readonly List<XElement> L;
        internal SPFolderCollection(IEnumerable<XElement> folders) { L = folders.ToList(); }
        public int Count => L.Count;
        public SPFolder this[int index] => new SPFolder(L[index]);
    }

    /// <summary>A document (its current version), an attachment or a file at a web's root.</summary>
    public class SPFile
    {
        internal readonly XElement E;
        internal SPFile(XElement e) { E = e; }
        XElement Current => E.Name == "Item" ? E.Elements("Version").Last() : E;
        string Path => E.Farm().ContentPath(Current.A("Content"));
        public string Name => E.A("Name");
        public Guid UniqueId => E.Id();
        public string Url => E.Rel();
        public long Length => new FileInfo(Path).Length;
        public int UIVersion => (int)Current.Attribute("Id");
        public SPFolder ParentFolder => new SPFolder(E.Parent);
        public SPFileVersionCollection Versions => new SPFileVersionCollection(E.Elements("Version").Where(v => v != Current));
        public Stream OpenBinaryStream() => File.OpenRead(Path);
        public Stream OpenBinaryStream(SPOpenBinaryOptions openOptions) => OpenBinaryStream();
        public void Delete() => X.Remove(E);
    }

    public class SPFileCollection
    {
        readonly XElement Web;
        readonly List<XElement> L;
        internal SPFileCollection(XElement web, IEnumerable<XElement> files) { Web = web; L = files.ToList(); }
        public int Count => L.Count;
        public SPFile this[int index] => new SPFile(L[index]);
        public void Delete(string urlOfFile) => X.Remove(X.Find(Web, urlOfFile));
    }

    /// <summary>An earlier version of a document.</summary>
    public class SPFileVersion
    {
        readonly XElement E;
        internal SPFileVersion(XElement e) { E = e; }
        string Path => E.Farm().ContentPath(E.A("Content"));
        public long Size => new FileInfo(Path).Length;
        public byte[] OpenBinary() => File.ReadAllBytes(Path);
    }

    public class SPFileVersionCollection
    {
        readonly List<XElement> L;
        internal SPFileVersionCollection(IEnumerable<XElement> versions) { L = versions.ToList(); }
        public SPFileVersion GetVersionFromID(int VersionId) => L.Where(v => (int)v.Attribute("Id") == VersionId).Select(v => new SPFileVersion(v)).FirstOrDefault();
    }

    /// <summary>A Version element: its Id is major * 512 + minor, as in 512 for 1.0.</summary>
    public class SPListItemVersion
    {
        readonly XElement E;
        internal SPListItemVersion(XElement e) { E = e; }
        public int VersionId => (int)E.Attribute("Id");
        public string VersionLabel => VersionId / 512 + "." + VersionId % 512;
        public SPListItem ListItem => new SPListItem(E.Parent);

        /// <summary>The current version is the item itself; earlier ones are under _vti_history.</summary>
        public string Url => E == E.Parent.Elements("Version").Last() ? ListItem.Url : "_vti_history/" + VersionId + "/" + ListItem.Url;
    }

    public class SPListItemVersionCollection : IEnumerable<SPListItemVersion>
    {
        readonly List<XElement> L;
        internal SPListItemVersionCollection(IEnumerable<XElement> versions) { L = versions.ToList(); }
        public SPListItemVersion GetVersionFromID(int versionId) => this.FirstOrDefault(v => v.VersionId == versionId);
        public IEnumerator<SPListItemVersion> GetEnumerator() => L.Select(v => new SPListItemVersion(v)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
