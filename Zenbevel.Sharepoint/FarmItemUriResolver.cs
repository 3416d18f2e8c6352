using System;
using System.Collections.Generic;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Zenbevel.Sharepoint
{
    /// <summary>
    /// Provide access to FarmItemUri and checks if it resolved or not.
    /// </summary>
    internal class FarmItemUriResolver
    {
        /// <summary>
        /// Famr item Uri to resolve.
        /// </summary>
        public FarmItemUri Uri;

        /// <summary>
        /// Text representation of all hierarchy values which it needs to resolve.
        /// </summary>
        private SortedDictionary<int, string> UriHierarchy;

        /// <summary>
        /// Constructor of resolver.
        /// </summary>
        /// <param name="uri">Famr item Uri to resolve.</param>
        public FarmItemUriResolver(FarmItemUri uri)
        {
            Uri = uri;
            // The hierarchy is copied into a sorted dictionary so its entries are visited in
            // ascending level order, root level first.
            UriHierarchy = new SortedDictionary<int, string>(uri.GetUriHierarchy());
        }

        /// <summary>
        /// Resolves uri value and checks if resolving is completed.
        /// </summary>
        /// <param name="resolvingValue">Text representation of resolving value.</param>
        /// <returns>>Returns true if uri value is resolved. Otherwise returns false.</returns>
        private Boolean Resolve(String resolvingValue)
        {
            // Only the lowest remaining level is compared; the loop either removes it or breaks on
            // the first pass and never reaches a later level.
            foreach (var uriItem in UriHierarchy)
            {
                // Comparison ignores case, so two URI values differing only in letter case resolve
                // to the same item.
                if (!uriItem.Value.Equals(resolvingValue, StringComparison.OrdinalIgnoreCase))
                {
                    break;
                }

                // The matched level is removed and the method returns at once, which avoids
                // modifying the dictionary while it is still being enumerated.
                UriHierarchy.Remove(uriItem.Key);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Param that indicates if all elements of the FarmItemUri have been resolved.
        /// </summary>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean IsResolvingCompleted()
        {
            // Resolving is complete only when every level has been matched and removed, one
            // Resolve call per level from the root downwards.
            return (UriHierarchy.Count == 0);
        }

        /// <summary>
        /// Get uri value of the root element.
        /// </summary>
        /// <returns>Text representation of the root element.</returns>
        public String GetRoot()
        {
            // The first entry in sorted order is the lowest unresolved level, the next value a
            // caller must match.
            foreach (var uriItem in UriHierarchy)
            {
                return uriItem.Value;
            }

            // An empty string is returned once every level has been resolved.
            return String.Empty;
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to Farm item.
        /// </summary>
        /// <param name="item">Farm item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPFarm item)
        {
            // Each overload turns the item into its URI value with the same builder used to create
            // URIs, so both sides are compared in the same form.
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to web service item.
        /// </summary>
        /// <param name="item">Web service item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPWebService item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to application item.
        /// </summary>
        /// <param name="item">Application item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPWebApplication item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to content database.
        /// </summary>
        /// <param name="item">Content database.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPContentDatabase item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to site item.
        /// </summary>
        /// <param name="item">Site item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPSite item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to Web item.
        /// </summary>
        /// <param name="item">Web item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPWeb item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to List item.
        /// </summary>
        /// <param name="item">List item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPList item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to List item item.
        /// </summary>
        /// <param name="item">List item item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPListItem item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to attachement item.
        /// </summary>
        /// <param name="item">Attachement item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPAttachement item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to document library item.
        /// </summary>
        /// <param name="item">Document library item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPDocumentLibrary item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to document library folder item.
        /// </summary>
        /// <param name="item">Document library folder item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPDocumentLibraryFolder item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to document library item item.
        /// </summary>
        /// <param name="item">Document library item item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPDocumentLibraryItem item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }

        /// <summary>
        /// Tries to resolve URI with the first element equal to document library item version item.
        /// </summary>
        /// <param name="item">Document library itemversion  item that will be used to check resolving.</param>
        /// <returns>Returns true if resolving is completed. Otherwise returns false.</returns>
        public Boolean Resolve(SPDocumentLibraryItemVersion item)
        {
            return Resolve(FarmItemUriBuilder.CreateUriValue(item));
        }
    }
}
