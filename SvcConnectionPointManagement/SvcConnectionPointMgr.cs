using System;
using System.Collections.Generic;
using System.Text;
using System.DirectoryServices;

namespace SvcConnectionPointManagement
{
    public class SvcConnectionPointMgr
    {
        /// <summary>
        /// SharePointAgentSCPName constant holds the name of the SharePoint Agent SCP.
        /// </summary>
        public const string SharePointAgentSCPIdentifier = "SharePointAgentSCPIdentifier";
        public const string SharePointAgentSCPName = "SharePointAgentSCP";

        private DirectoryEntry _start;

        public SvcConnectionPointMgr() : this(null) { }

        public SvcConnectionPointMgr(DirectoryEntry start)
        {
            _start = start;
        }

        /// <summary>
        /// This method searches for SCPs with a given keyword
        /// </summary>
        /// <param name="keyword">A GUID, for example SharePointAgentGuid in our case</param>
        /// <returns>
        /// A list of found SCPs to work with or null value if errors occurred.
        /// </returns>
        public List<SvcConnectionPoint> FindConnectionPoints(string keyword)
        {
            return GetSCPList(_start, keyword);
        }

        /// <summary>
        /// This method removes an SCP from a given computer in the AD, if it is there.
        /// </summary>
        /// <param name="computerName">A computer(namely SharePoint server) name without domain names.</param>
        /// <param name="adsName">The ADS name of the object to remove.</param>
        public void DeleteConnectionPoint(String computerName, String adsName)
        {
            // Get Computer Object
            DirectoryEntry fullComputerObject = GetComputerObject(computerName);
            if (fullComputerObject == null)
            {
                // Error, computer not found
                return;
            }

            // Children.Find and Add expect a relative name with its prefix, so a bare name such as
            // "MySCP" becomes "CN=MySCP". Any name already containing "CN=" anywhere is left as
            // is.
            if (!adsName.Contains("CN="))
            {
                adsName = "CN=" + adsName;
            }

            DirectoryEntry oldSCP = null;

            // Find throws when no child has that name; the exception is swallowed so a missing SCP
            // just means there is nothing to delete.
            try
            {
                oldSCP = fullComputerObject.Children.Find(adsName);
            }
            catch
            {
            }

            if (oldSCP != null)
            {
                // Removal takes effect in the directory at once, without a separate commit.
                fullComputerObject.Children.Remove(oldSCP);
            }
        }

        /// <summary>
        /// This method created a new SCP within a given computer in the AD.
        /// </summary>
        /// <param name="keyword">A GUID, for example SharePointAgentGuid in our case</param>
        /// <param name="computerName">A computer(namely SharePoint server) name without domain names.</param>
        /// <param name="adsName">An ADS name for the new object.</param>
        /// <param name="dnsName">SharePoint OpenSearch service DNS name.</param>
        /// <param name="bindingOptions"></param>
        /// <returns>
        /// A class object which is a wrapper around the ADSI interface.
        /// We can work with it if we want, but we need to call "Commit()" method
        /// in order to save the performed changes in the AD.
        /// </returns>
        public SvcConnectionPoint CreateConnectionPoint(
            String keyword, String computerName,
            String adsName, String dnsName, String bindingOptions)
        {
            // Get Computer Object
            DirectoryEntry fullComputerObject = GetComputerObject(computerName);
            if (fullComputerObject == null)
            {
                // Error, computer not found
                return null;
            }

            // Create new SCP
            // Is an SCP already there ?
            if (!adsName.Contains("CN="))
            {
                adsName = "CN=" + adsName;
            }

            DirectoryEntry newSCP = null;

            try
            {
                // An existing SCP with this name is reused, so calling this again updates it in
                // place instead of failing on a duplicate.
                newSCP = fullComputerObject.Children.Find(adsName);
            }
            catch
            {
            }

            if (newSCP == null)
            {
                // The new child exists only locally until the Commit below writes it together with
                // its attributes.
                newSCP = fullComputerObject.Children.Add(adsName, "serviceConnectionPoint");
                newSCP.Properties["objectClass"].Value = "serviceConnectionPoint"; // Mono's Children.Add does not send the class it is given
            }

            // Set the SCP Attributes.
            // First, create the SvcConnectionPoint object based on the DirectoryEntry newSCP.
            SvcConnectionPoint sharepoint_scp = new SvcConnectionPoint(newSCP);
            // Now, set properties to it.
            sharepoint_scp.svcKeyword = keyword;
            // Keywords is set as a single value, which replaces every keyword the entry had
            // before.
            sharepoint_scp.dnsName = dnsName;
            sharepoint_scp.svcBinding = bindingOptions;
            // Commit the changes.
            sharepoint_scp.Commit();

            // Return
            return sharepoint_scp;
        }
        #region Protected Methods
        protected List<SvcConnectionPoint> GetSCPList(DirectoryEntry start, string uuid)
        {
            // Escaping keeps a keyword holding characters such as '*' or ')' from widening or
            // breaking the filter; a null keyword becomes an empty value.
            string filter = "(keywords=" + EscapeFilterValue(uuid) + ")";

            // Build the PropertiesToLoad.
            List<string> ptl = new List<string>();
            ptl.Add("serviceDNSName");
            ptl.Add("serviceBindingInformation");

            // Search within the existing directory.
            DirectorySearcher ds = null;
            // Without a start entry the searcher roots at the current domain.
            if (start != null)
            {
                ds = new DirectorySearcher(start, filter);
            }
            else
            {
                ds = new DirectorySearcher(new DirectoryEntry(), filter); // Mono's searcher has no default root; the empty entry is the current domain
            }

            // Only these attributes are loaded with the results; the wrappers read other
            // attributes through their entries.
            ds.PropertiesToLoad.AddRange(ptl.ToArray());

            // Search and convert into native list.
            SearchResultCollection src = null;
            try
            {
                // Results are turned into entries one at a time while enumerating, so a failure
                // partway through also yields null rather than a partial list.
                src = ds.FindAll();

                if (src == null)
                {
                    return null;
                }

                List<SvcConnectionPoint> retList = new List<SvcConnectionPoint>();

                foreach (SearchResult sr in src)
                {
                    SvcConnectionPoint scp = new SvcConnectionPoint(sr.GetDirectoryEntry());
                    retList.Add(scp);
                }

                return retList;
            }
            catch
            {
                // Any search error is reported as null, distinct from an empty list, which means
                // no SCP matched.
                return null;
            }
            finally
            {
                // The results hold unmanaged search handles that the collector does not free; the
                // entries made from them stay usable.
                if (src != null)
                {
                    src.Dispose();
                }
            }
        }

        protected DirectoryEntry GetComputerObject(String objectName)
        {
            DirectorySearcher ds = new DirectorySearcher(new DirectoryEntry()); // Mono's searcher has no default root; the empty entry is the current domain

            // Searching...
            string escapedName = EscapeFilterValue(objectName);
            // The name is matched against either cn or dn, and only objects of class computer
            // qualify; it is escaped so characters in the name cannot change the filter.
            ds.Filter = "(&(objectClass=computer)(|(cn=" + escapedName + ")(dn=" + escapedName + ")))";
            // Searches from the default naming context of the current domain; when several
            // computers match, only the first one found is used.
            SearchResult sr = ds.FindOne();

            if (sr == null)
            {
                return null;
            }

            return sr.GetDirectoryEntry();
        }
        #endregion

        // Escapes the characters that have a special meaning in an LDAP search filter value.
        private static string EscapeFilterValue(string value)
        {
            // A null value becomes an empty string, giving filters such as "(keywords=)".
            if (value == null)
            {
                return "";
            }

            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    // Each special character becomes a backslash and its two hex digits, for
                    // example "a*b" gives "a\2ab". The backslash itself must be escaped too, so
                    // input text cannot pass through as an escape sequence.
                    case '\\':
                        sb.Append("\\5c");
                        break;
                    case '*':
                        sb.Append("\\2a");
                        break;
                    case '(':
                        sb.Append("\\28");
                        break;
                    case ')':
                        sb.Append("\\29");
                        break;
                    case '\0':
                        sb.Append("\\00");
                        break;
                    default:
                        sb.Append(ch);
                        break;
                }
            }

            return sb.ToString();
        }
    } // SvcConnectionPointMgr
}
