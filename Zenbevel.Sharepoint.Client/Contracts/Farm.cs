using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace Zenbevel.Sharepoint.Client
{
    /// <summary>
    /// A farm opened on the agent (LocalFarm) or reached over WCF (RemoteFarm).
    /// </summary>
    public interface Farm : IDisposable
    {
        FarmBrowser GetBrowser();
        AttachementsDownloader GetAttachementsDownloader();
        SearchTask Search(FarmObject root, List<string> substrings);
        StreamSearchTask SearchStreams(FarmObject root, List<string> substrings);
        SiteCollectionExporter GetExporter();
        SiteCollectionImporter GetImporter();
    }

    public interface FarmBrowser : IDisposable
    {
        FarmObject GetRoot();
        FarmObjectCollection GetChildren(FarmObject parent);
        FarmObject GetParent(FarmObject child);
        bool IsSiteContainObject(FarmObject webSiteObject, string objectServerRelativeUrl);
        FarmObjectDetails GetDetails(FarmObject requiringDetailObject);
        FarmVersion GetVersion();
    }

    public interface AgentPermissionChecker : IDisposable
    {
        bool CheckFolderWriteAccessibility(string path, NetCredentials credentials);
    }

    /// <summary>
    /// The client form of a farm item; ObjectType holds the farm item type names.
    /// </summary>
    [DataContract]
    public class FarmObject
    {
        public enum ObjectType
        {
            Unknown,
            Farm,
            WebService,
            WebApplication,
            ContentDatabase,
            Site,
            Web,
            List,
            ListItem,
            ListItemAttachment,
            DocumentLibrary,
            DocumentLibraryFolder,
            DocumentLibraryItem,
            DocumentLibraryItemVersion
        }

        [DataMember] public ObjectType FarmObjectType;
        [DataMember] public string Name;
        [DataMember] public bool HasChildren;
        [DataMember] public FarmObjectUri ObjectUri;
        [DataMember] public string ServerRelativeUrl;
        [DataMember] public string SiteCollectionUrl;
    }

    [DataContract]
    public class FarmObjectUri
    {
        public FarmObjectUri(SortedDictionary<int, string> uriHierarchy)
        {
            UriHierarchy = uriHierarchy;
        }

        public SortedDictionary<int, string> GetUriHierarchy()
        {
            return UriHierarchy;
        }

        /// <summary>
        /// True when the given URI's deepest level is one of this URI's levels, i.e. that object
        /// lies on the path to this one. Levels match by value, so a content-database farm and the
        /// live farm agree below their different roots.
        /// </summary>
        public bool IsContainDatabaseUri(FarmObjectUri uri)
        {
            var levels = uri.GetUriHierarchy().Values;
            return levels.Count > 0 && UriHierarchy.ContainsValue(levels.Last());
        }

        [DataMember] SortedDictionary<int, string> UriHierarchy;
    }

    [CollectionDataContract]
    public class FarmObjectCollection : List<FarmObject>
    {
    }

    [DataContract]
    public class FarmObjectDetails
    {
        [DataMember] public FarmObjectLocation Location;
    }

    [DataContract]
    public class FarmObjectLocation
    {
        [DataMember] public string Server;
        [DataMember] public string Instance;
        [DataMember] public string Database;
    }

    [DataContract]
    public class FarmVersion
    {
        [DataMember] public int Build { get; set; }
        [DataMember] public int Major { get; set; }
        [DataMember] public short MajorRevision { get; set; }
        [DataMember] public int Minor { get; set; }
        [DataMember] public short MinorRevision { get; set; }
        [DataMember] public int Revision { get; set; }

        /// <summary>
        /// SharePoint 2007 is major version 12.
        /// </summary>
        public bool IsSharepoint2007()
        {
            return Major == 12;
        }
    }

    [DataContract]
    public class NetCredentials
    {
        [DataMember] public string Domain;
        [DataMember] public string User;
        [DataMember] public string Password;
    }
}
