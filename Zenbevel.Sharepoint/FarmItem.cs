using System;
using System.IO;

namespace Zenbevel.Sharepoint
{
  /// <summary>
  /// A farm item of which the farm is built.
  /// </summary>
  public class FarmItem
  {
    /// <summary>
    /// Defines Content database details.
    /// </summary>
    public class ItemContentDatabase
    {
      /// <summary>
      /// Server, instance and database name that together locate the content database.
      /// </summary>
      public String Server { get; set; }
      public String Instance { get; set; }
      /// <summary>
      /// Database is the name within the instance.
      /// </summary>
      public String Database { get; set; }
    }

    /// <summary>
    /// Type of the farm item.
    /// </summary>
    public FarmItemType ItemType;

    /// <summary>
    /// Address of the farm item.
    /// </summary>
    public FarmItemUri Uri;

    /// <summary>
    /// Indicates whether the exported farm item (folders and documents) has child items.
    /// </summary>
    public Boolean HasChildren;

    /// <summary>
    /// Farm item name.
    /// </summary>
    public String Name = String.Empty;

    /// <summary>
    /// Contains a public URL path to a document, folder, list, list item, site, or Web site.
    /// This value contains the path to the document, folder, list, list item, site, or Web site relative to the root of its containing Web application.
    /// </summary>
    public String ServerRelativeUrl = String.Empty;

    /// <summary>
    /// The path to sub web site if exists else the path to the site.
    /// </summary>
    public String SiteCollectionUrl = String.Empty;

    /// <summary>
    /// Contains the database information on the content database.
    /// </summary>
    public ItemContentDatabase ItemDatabase;

    /// <summary>
    /// Size in bytes of the content data if any.
    /// </summary>
    public Int64 Size;

    /// <summary>
    /// Returns the content of the object. This object returns byte stream.
    /// </summary>
    public Func<Stream> OpenStream = new Func<Stream>(() => null);
  }
}
