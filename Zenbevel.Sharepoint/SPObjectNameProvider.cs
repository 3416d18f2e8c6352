/*
 * Picks the label that is shown for each kind of SharePoint object in the browsed tree. Most kinds
 * use Name and fall back to DisplayName when Name is null or empty. Site collections use their
 * URL, lists and libraries use their title, and versions use their label. A root web always gets
 * the fixed text "Root Site".
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System;

namespace Zenbevel.Sharepoint
{
	internal static class SPObjectNameProvider
	{
		public static string GetName(SPFarm item)
		{
			if (!string.IsNullOrEmpty(item.Name))
			{
				return item.Name;
			}
			return item.DisplayName;
		}

		public static string GetName(SPWebService item)
		{
			if (!string.IsNullOrEmpty(item.Name))
			{
				return item.Name;
			}
			return item.DisplayName;
		}

		public static string GetName(SPWebApplication item)
		{
			if (!string.IsNullOrEmpty(item.Name))
			{
				return item.Name;
			}
			return item.DisplayName;
		}

		public static string GetName(SPContentDatabase item)
		{
			if (!string.IsNullOrEmpty(item.Name))
			{
				return item.Name;
			}
			return item.DisplayName;
		}

		public static string GetName(SPSite item)
		{
			return item.Url;
		}

		public static string GetName(SPWeb item)
		{
			// Non-root webs return Name with no fallback, even when Name is empty.
			if (!item.IsRootWeb)
			{
				return item.Name;
			}
			return "Root Site";
		}

		public static string GetName(SPList item)
		{
			return item.Title;
		}

		public static string GetName(SPListItem item)
		{
			// Discussions are labelled by their Subject field and messages by the text of their
			// Created value. If that field is null, the label falls back to Name and then
			// DisplayName, as for other items.
			string contentTypeName = item.ContentType.Name;
			if (contentTypeName.Equals("Discussion", StringComparison.OrdinalIgnoreCase))
			{
				object fieldValue = item["Subject"];
				if (fieldValue != null)
				{
					return fieldValue.ToString();
				}
			}
			else if (contentTypeName.Equals("Message", StringComparison.OrdinalIgnoreCase))
			{
				object fieldValue = item["Created"];
				if (fieldValue != null)
				{
					return fieldValue.ToString();
				}
			}
			if (!string.IsNullOrEmpty(item.Name))
			{
				return item.Name;
			}
			return item.DisplayName;
		}

		public static string GetName(SPAttachement item)
		{
			// The label is the file name alone, with no folder part.
			return item.AttachementFile.Name;
		}

		public static string GetName(SPDocumentLibrary item)
		{
			return item.Title;
		}

		public static string GetName(SPDocumentLibraryFolder item)
		{
			if (!string.IsNullOrEmpty(item.Value.Name))
			{
				return item.Value.Name;
			}
			return item.Value.DisplayName;
		}

		public static string GetName(SPDocumentLibraryItem item)
		{
			if (!string.IsNullOrEmpty(item.Value.Name))
			{
				return item.Value.Name;
			}
			return item.Value.DisplayName;
		}

		public static string GetName(SPDocumentLibraryItemVersion item)
		{
			return item.Version.VersionLabel;
		}
	}
}
