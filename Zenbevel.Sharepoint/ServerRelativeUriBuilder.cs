/*
 * Builds the server-relative path of each kind of object in the browsed tree, written with
 * backslashes instead of forward slashes. The farm, web services, web applications and content
 * databases sit above any site collection, so each of them gets an empty string.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;
using System.IO;

namespace Zenbevel.Sharepoint
{
	internal static class ServerRelativeUriBuilder
	{
		public static string Build(SPFarm item)
		{
			return string.Empty;
		}

		public static string Build(SPWebService item)
		{
			return string.Empty;
		}

		public static string Build(SPWebApplication item)
		{
			return string.Empty;
		}

		public static string Build(SPContentDatabase item)
		{
			return string.Empty;
		}

		public static string Build(SPSite item)
		{
			// An empty site URL becomes "/", which is returned as "\".
			return ServerRelativeUriBuilder.NormalizeSeparator(string.IsNullOrEmpty(item.ServerRelativeUrl) ? "/" : item.ServerRelativeUrl);
		}

		public static string Build(SPWeb item)
		{
			// An empty web URL is replaced by the literal "Root Site", the same text that
			// SPObjectNameProvider uses for root webs.
			return ServerRelativeUriBuilder.NormalizeSeparator(string.IsNullOrEmpty(item.ServerRelativeUrl) ? "Root Site" : item.ServerRelativeUrl);
		}

		public static string Build(SPList item)
		{
			return ServerRelativeUriBuilder.NormalizeSeparator(item.RootFolder.ServerRelativeUrl);
		}

		public static string Build(SPListItem item)
		{
			return ServerRelativeUriBuilder.NormalizeSeparator(item["ServerUrl"].ToString());
		}

		public static string Build(SPAttachement item)
		{
			// The web path, the item URL and the attachment name are joined. For example, web
			// "/sites/a", item URL "Lists/T/1" and name "f.txt" give "\sites\a\Lists\T\1\f.txt".
			// Path.Combine treats a part that starts with a separator as rooted, and then that
			// part replaces everything before it.
			return ServerRelativeUriBuilder.NormalizeSeparator(Path.Combine(ServerRelativeUriBuilder.Build(item.AttachementListItem.Web), Path.Combine(item.AttachementListItem.Url, item.AttachementName)));
		}

		public static string Build(SPDocumentLibrary item)
		{
			return ServerRelativeUriBuilder.NormalizeSeparator(item.RootFolder.ServerRelativeUrl);
		}

		public static string Build(SPDocumentLibraryFolder item)
		{
			return ServerRelativeUriBuilder.NormalizeSeparator(item.Value.Folder.ServerRelativeUrl);
		}

		public static string Build(SPDocumentLibraryItem item)
		{
			return ServerRelativeUriBuilder.NormalizeSeparator(item.Value["ServerUrl"].ToString());
		}

		public static string Build(SPDocumentLibraryItemVersion item)
		{
			// Joined the same way as attachments, with the version label as the last segment.
			return ServerRelativeUriBuilder.NormalizeSeparator(Path.Combine(ServerRelativeUriBuilder.Build(item.Version.ListItem.Web), Path.Combine(item.Version.ListItem.Url, item.Version.VersionLabel)));
		}

		private static string NormalizeSeparator(string url)
		{
			// Every forward slash is replaced, not just the first.
			return url.Replace("/", "\\");
		}
	}
}
