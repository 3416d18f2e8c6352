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
        internal readonly XElement Element;
        internal SPSite(XElement element) { Element = element; }

        /// <summary>Opens the site collection of the local farm that holds the URL.</summary>
        public SPSite(string requestUrl) : this(SPFarm.Local.Element.Descendants("WebApplication").Descendants("Site").Where(site => FarmXml.Under(requestUrl, site.AttributeValue("Url")))
            .OrderBy(site => site.AttributeValue("Url").Length).Last()) { }

        public string Url => Element.AttributeValue("Url").TrimEnd('/');
        public string ServerRelativeUrl => Element.Url();
        public SPWeb RootWeb => new SPWeb(Element.Element("Web"));
        public SPContentDatabase ContentDatabase => new SPContentDatabase(Element.Parent);
        public Guid ID => Element.Id();
        public SPWebCollection AllWebs => new SPWebCollection(Element.Descendants("Web"));
        public string MakeFullUrl(string strUrl) => new Uri(Url).GetLeftPart(UriPartial.Authority) + strUrl;

        /// <summary>Opens the web at the URL, or the deepest web above it.</summary>
        public SPWeb OpenWeb(string strUrl)
        {
            var url = FarmXml.ToServerRelativeUrl(Element.Element("Web"), strUrl);
            return new SPWeb(Element.Descendants("Web").Where(web => FarmXml.Under(url, web.Url())).OrderBy(web => web.Url().Length).Last());
        }

        /// <summary>
        /// Dispose does nothing here, unlike SharePoint's SPSite, which releases the unmanaged
        /// resources it holds when disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement Element;
        internal SPWeb(XElement element) { Element = element; }
        public string ServerRelativeUrl => Element.Url();
        public string Url => Site.MakeFullUrl(ServerRelativeUrl);
        public Guid ID => Element.Id();
        public string Name => Element.AttributeValue("Name") ?? "";
        public bool IsRootWeb => Element.Parent.Name == "Site";
        public SPWeb ParentWeb => IsRootWeb ? null : new SPWeb(Element.Parent);
        public SPSite Site => new SPSite(Element.Ancestors("Site").First());
        public SPListCollection Lists => new SPListCollection(Element.Elements("List"));
        public SPWebCollection Webs => new SPWebCollection(Element.Elements("Web"));
        public string WebTemplate => Element.AttributeValue("WebTemplate");
        public short Configuration => short.Parse(Element.AttributeValue("Configuration") ?? "0");
        /// <summary>
        /// AllowUnsafeUpdates is only stored here, and no Update or Delete checks it. In SharePoint
        /// it decides whether changes are allowed on a GET request or without a form digest.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }

        /// <summary>Files kept at the web's root.</summary>
        public SPFileCollection Files => new SPFileCollection(Element, Element.Elements("File"));

        /// <summary>Folders at the web's root: the root folders of its lists.</summary>
        public SPFolderCollection Folders => new SPFolderCollection(Element.Elements("List"));

        /// <summary>The list whose root folder is at the URL; as in SharePoint, FileNotFoundException if there is none.</summary>
        public SPList GetList(string strUrl) => Element.Elements("List").Where(list => list.Url().Equals(FarmXml.ToServerRelativeUrl(Element, strUrl), FarmXml.IgnoreCase)).Select(SPList.FromElement).FirstOrDefault()
            ?? throw new FileNotFoundException("No list at " + strUrl);

        /// <summary>The file (a document or attachment), folder or list item at the URL, or null.</summary>
        public object GetObject(string strUrl)
        {
            var element = FarmXml.Find(Element, strUrl);
            if (element == null) return null;
            if (element.Name == "List" || element.Name == "Folder") return new SPFolder(element);
            return element.Name == "Item" && SPList.FromElement(element.Ancestors("List").First()).BaseType == SPBaseType.GenericList ? (object)new SPListItem(element) : new SPFile(element);
        }

        /// <summary>
        /// This stub throws FileNotFoundException when nothing of the web matches the URL.
        /// SharePoint's GetFile instead returns an SPFile whose Exists is false.
        /// </summary>
        public SPFile GetFile(string strUrl) => new SPFile(FarmXml.Find(Element, strUrl) ?? throw new FileNotFoundException("No file at " + strUrl));
        public void Update() => Element.Farm().Save();
        public void Delete() => FarmXml.Remove(Element);
        /// <summary>
        /// Dispose does nothing here, unlike SharePoint's SPWeb, which releases its resources when
        /// disposed.
        /// </summary>
        public void Dispose() { }
    }

    public class SPWebCollection : IEnumerable<SPWeb>
    {
        readonly List<XElement> Webs;
        internal SPWebCollection(IEnumerable<XElement> webs) { Webs = webs.ToList(); }
        public int Count => Webs.Count;
        public SPWeb this[int index] => new SPWeb(Webs[index]);
        public string[] Names => Webs.Select(web => web.AttributeValue("Name") ?? "").ToArray();
        public void Delete(string strWebUrl) => FarmXml.Remove(Webs.First(web => strWebUrl.Equals(web.AttributeValue("Name"), FarmXml.IgnoreCase)));
        public IEnumerator<SPWeb> GetEnumerator() => Webs.Select(web => new SPWeb(web)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class SPList
    {
        internal readonly XElement Element;
        internal SPList(XElement element) { Element = element; }
        internal static SPList FromElement(XElement list) => list.AttributeValue("BaseType") == "DocumentLibrary" ? new SPDocumentLibrary(list) : new SPList(list);

        public SPWeb ParentWeb => new SPWeb(Element.Parent);
        public string ParentWebUrl => Element.Parent.Url();
        public SPFolder RootFolder => new SPFolder(Element);
        public Guid ID => Element.Id();
        public string Title => Element.AttributeValue("Title");
        public SPBaseType BaseType => (SPBaseType)Enum.Parse(typeof(SPBaseType), Element.AttributeValue("BaseType") ?? "GenericList");
        public SPListTemplateType BaseTemplate => (SPListTemplateType)Enum.Parse(typeof(SPListTemplateType), BaseType.ToString());
        public bool EnableAttachments => Element.Flag("EnableAttachments", BaseType == SPBaseType.GenericList);
        public bool EnableVersioning => Element.Flag("EnableVersioning", false);
        public bool AllowDeletion { get => Element.Flag("AllowDeletion", true); set => Element.SetAttributeValue("AllowDeletion", value); }
        public int ItemCount => Rows(Element, "RecursiveAll").Count();
        public SPListItemCollection Items => GetItems(new SPQuery { ViewAttributes = "Scope='Recursive'" });
        public void Update() => Element.Farm().Save();
        public void Delete() => FarmXml.Remove(Element);

        public SPListItem GetItemByUniqueId(Guid uniqueId) => new SPListItem(Rows(Element, "RecursiveAll").FirstOrDefault(row => row.Id() == uniqueId)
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
            var rows = Rows(query.Folder?.Element ?? Element, scope).Where(row => where == null || Match(where, row)).ToList();
            var start = query.ListItemCollectionPosition?.Row ?? 0;
            var count = query.RowLimit == 0 ? rows.Count - start : (int)Math.Min(query.RowLimit, rows.Count - start);
            return new SPListItemCollection(rows.GetRange(start, count), start + count < rows.Count ? new SPListItemCollectionPosition(start + count) : null);
        }

        static IEnumerable<XElement> Rows(XElement folder, string scope) => scope == "Recursive" ? folder.Descendants("Item")
            : (scope == "RecursiveAll" ? folder.Descendants() : folder.Elements()).Where(element => element.Name == "Item" || element.Name == "Folder");

        /// <summary>
        /// This stub understands only Where, And, IsNotNull, Eq, Gt and Contains. Any other CAML
        /// element, such as Or, Neq or Lt, throws NotSupportedException, whereas SharePoint accepts
        /// them.
        /// </summary>
        static bool Match(XElement caml, XElement row)
        {
            var name = (string)caml.Element("FieldRef")?.Attribute("Name");
            var value = (string)caml.Element("Value");
            var field = name == null ? null : Field(row, name);
            switch (caml.Name.LocalName)
            {
                case "Where":
                case "And": return caml.Elements().All(condition => Match(condition, row));
                case "IsNotNull": return field != null;
                case "Eq": return string.Equals(field, value, FarmXml.IgnoreCase);
                // Gt parses both sides as integers and throws on text that is not a number.
                // SharePoint instead compares by the field's type, such as dates or text.
                case "Gt": return field != null && int.Parse(field) > int.Parse(value);
                case "Contains": return field != null && field.IndexOf(value, FarmXml.IgnoreCase) >= 0;
                default: throw new NotSupportedException("CAML element " + caml.Name);
            }
        }

        static string Field(XElement row, string name)
        {
            switch (name)
            {
                case "UniqueId": return row.Id().ToString("B");
                case "FileLeafRef": return row.AttributeValue("Name");
                case "Attachments": return row.Elements("Attachment").Count().ToString();
                case "DocIcon": return row.Name == "Item" && row.Ancestors("List").First().AttributeValue("BaseType") == "DocumentLibrary" ? Path.GetExtension(row.AttributeValue("Name")).TrimStart('.') : null;
                default: return row.AttributeValue(name);
            }
        }
    }

    public class SPDocumentLibrary : SPList { internal SPDocumentLibrary(XElement element) : base(element) { } }

    public class SPListCollection : IEnumerable<SPList>
    {
        readonly List<XElement> Lists;
        internal SPListCollection(IEnumerable<XElement> lists) { Lists = lists.ToList(); }
        public int Count => Lists.Count;
        public SPList this[int index] => SPList.FromElement(Lists[index]);
        public IEnumerator<SPList> GetEnumerator() => Lists.Select(SPList.FromElement).GetEnumerator();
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
        readonly List<XElement> Rows;

        internal SPListItemCollection(List<XElement> rows, SPListItemCollectionPosition next)
        {
            Rows = rows;
            ListItemCollectionPosition = next;
        }

        public int Count => Rows.Count;
        public SPListItem this[int index] => new SPListItem(Rows[index]);
        public SPListItemCollectionPosition ListItemCollectionPosition { get; }
        public IEnumerator<SPListItem> GetEnumerator() => Rows.Select(row => new SPListItem(row)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>An Item (a document in a library) or a Folder.</summary>
    public class SPListItem
    {
        internal readonly XElement Element;
        internal SPListItem(XElement element) { Element = element; }
        public Guid UniqueId => Element.Id();
        public string Name => Element.AttributeValue("Name");
        public string DisplayName => Element.AttributeValue("Title") ?? Path.GetFileNameWithoutExtension(Name);
        public string Url => Element.WebRelativeUrl();
        public SPFileSystemObjectType FileSystemObjectType => Element.Name == "Folder" ? SPFileSystemObjectType.Folder : SPFileSystemObjectType.File;
        public SPList ParentList => SPList.FromElement(Element.Ancestors("List").First());
        public SPWeb Web => new SPWeb(Element.Ancestors("Web").First());
        public SPFolder Folder => Element.Name == "Folder" ? new SPFolder(Element) : null;
        public SPFile File => Element.Name == "Item" && ParentList.BaseType == SPBaseType.DocumentLibrary ? new SPFile(Element) : null;
        public SPAttachmentCollection Attachments => new SPAttachmentCollection(Element);
        public SPFieldCollection Fields => new SPFieldCollection(Element.Ancestors("List").First());
        public SPListItemVersionCollection Versions => new SPListItemVersionCollection(Element.Elements("Version"));
        public SPContentType ContentType => new SPContentType(Element.AttributeValue("ContentType") ?? (Element.Name == "Folder" ? "Folder" : File != null ? "Document" : "Item"));

        /// <summary>A field: ServerUrl, or the item's attribute of that name (null if it has none).</summary>
        public object this[string fieldName] => fieldName == "ServerUrl" ? Element.Url() : Element.AttributeValue(fieldName);

        public void Delete() => FarmXml.Remove(Element);
    }

    public class SPFieldCollection
    {
        readonly XElement List;
        internal SPFieldCollection(XElement list) { List = list; }

        /// <summary>Generic lists have the Attachments field; other fields are the items' attributes.</summary>
        public bool ContainsField(string strName) => strName == "Attachments" ? SPList.FromElement(List).BaseType == SPBaseType.GenericList
            : List.Descendants("Item").Any(item => item.Attribute(strName) != null);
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
        public string UrlPrefix => FarmXml.Join(Item.Ancestors("List").First().Url(), "Attachments/" + Item.Id() + "/");
        public int Count => Item.Elements("Attachment").Count();
        public IEnumerator<string> GetEnumerator() => Item.Elements("Attachment").Select(attachment => attachment.AttributeValue("Name")).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A list's root folder, a Folder, or an item's attachment folder.</summary>
    public class SPFolder
    {
        internal readonly XElement Element;
        internal SPFolder(XElement element) { Element = element; }
        public string ServerRelativeUrl => Element.Url();
        public string Url => Element.WebRelativeUrl();
        public Guid ParentListId => Element.AncestorsAndSelf("List").First().Id();
        public SPWeb ParentWeb => new SPWeb(Element.Ancestors("Web").First());
        public void Delete() => FarmXml.Remove(Element);
    }

    public class SPFolderCollection
    {
        readonly List<XElement> Folders;
        internal SPFolderCollection(IEnumerable<XElement> folders) { Folders = folders.ToList(); }
        public int Count => Folders.Count;
        public SPFolder this[int index] => new SPFolder(Folders[index]);
    }

    /// <summary>A document (its current version), an attachment or a file at a web's root.</summary>
    public class SPFile
    {
        internal readonly XElement Element;
        internal SPFile(XElement element) { Element = element; }
        XElement Current => Element.Name == "Item" ? Element.Elements("Version").Last() : Element;
        string Path => Element.Farm().ContentPath(Current.AttributeValue("Content"));
        public string Name => Element.AttributeValue("Name");
        public Guid UniqueId => Element.Id();
        public string Url => Element.WebRelativeUrl();
        public long Length => new FileInfo(Path).Length;
        public int UIVersion => (int)Current.Attribute("Id");
        public SPFolder ParentFolder => new SPFolder(Element.Parent);
        public SPFileVersionCollection Versions => new SPFileVersionCollection(Element.Elements("Version").Where(version => version != Current));
        public Stream OpenBinaryStream() => File.OpenRead(Path);
        /// <summary>
        /// The option is ignored, and the file opens as with no options. In SharePoint,
        /// SkipVirusScan skips the virus scan on open.
        /// </summary>
        public Stream OpenBinaryStream(SPOpenBinaryOptions openOptions) => OpenBinaryStream();
        public void Delete() => FarmXml.Remove(Element);
    }

    public class SPFileCollection
    {
        readonly XElement Web;
        readonly List<XElement> Files;
        internal SPFileCollection(XElement web, IEnumerable<XElement> files) { Web = web; Files = files.ToList(); }
        public int Count => Files.Count;
        public SPFile this[int index] => new SPFile(Files[index]);
        public void Delete(string urlOfFile) => FarmXml.Remove(FarmXml.Find(Web, urlOfFile));
    }

    /// <summary>An earlier version of a document.</summary>
    public class SPFileVersion
    {
        readonly XElement Element;
        internal SPFileVersion(XElement element) { Element = element; }
        string Path => Element.Farm().ContentPath(Element.AttributeValue("Content"));
        public long Size => new FileInfo(Path).Length;
        public byte[] OpenBinary() => File.ReadAllBytes(Path);
    }

    public class SPFileVersionCollection
    {
        readonly List<XElement> Versions;
        internal SPFileVersionCollection(IEnumerable<XElement> versions) { Versions = versions.ToList(); }
        public SPFileVersion GetVersionFromID(int VersionId) => Versions.Where(version => (int)version.Attribute("Id") == VersionId).Select(version => new SPFileVersion(version)).FirstOrDefault();
    }

    /// <summary>A Version element: its Id is major * 512 + minor, as in 512 for 1.0.</summary>
    public class SPListItemVersion
    {
        readonly XElement Element;
        internal SPListItemVersion(XElement element) { Element = element; }
        public int VersionId => (int)Element.Attribute("Id");
        public string VersionLabel => VersionId / 512 + "." + VersionId % 512;
        public SPListItem ListItem => new SPListItem(Element.Parent);

        /// <summary>The current version is the item itself; earlier ones are under _vti_history.</summary>
        public string Url => Element == Element.Parent.Elements("Version").Last() ? ListItem.Url : "_vti_history/" + VersionId + "/" + ListItem.Url;
    }

    public class SPListItemVersionCollection : IEnumerable<SPListItemVersion>
    {
        readonly List<XElement> Versions;
        internal SPListItemVersionCollection(IEnumerable<XElement> versions) { Versions = versions.ToList(); }
        public SPListItemVersion GetVersionFromID(int versionId) => this.FirstOrDefault(version => version.VersionId == versionId);
        public IEnumerator<SPListItemVersion> GetEnumerator() => Versions.Select(version => new SPListItemVersion(version)).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
