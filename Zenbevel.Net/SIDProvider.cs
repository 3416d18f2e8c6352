/*
 * Finds a user's SID by querying Win32_UserAccount over a WMI scope opened with that same user's
 * credentials, and returns "none" when nothing matches.
 */
using System;
using System.Management;

namespace Zenbevel.Net
{
   public static class SIDProvider
   {
      public static string GetDomainUserSID(string machineName, string username, string password, string domain)
      {
         string sid = "none";
         string query = "SELECT * FROM Win32_UserAccount WHERE Name='" + EscapeWql(username) + "' AND Domain='" + EscapeWql(domain) + "'";
         ObjectQuery objectQuery = new ObjectQuery(query);

         ManagementObjectSearcher searcher = new ManagementObjectSearcher(
            ManagementScopeProvider.GetScope(machineName, username, password, domain), 
            objectQuery);

         // When several accounts match, the SID read last is returned.
         foreach (ManagementObject queryObj in searcher.Get())
            sid = queryObj["SID"].ToString();
         return sid;
      }

      private static string EscapeWql(string value)
      {
         if (value == null)
            return null;
         // Backslashes are doubled first, so the one added before a quote is not doubled again;
         // for example, O'Brien becomes O\'Brien.
         return value.Replace("\\", "\\\\").Replace("'", "\\'");
      }
   }
}
