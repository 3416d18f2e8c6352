/*
 * Builds and connects a WMI scope for the root\CIMV2 namespace, with impersonation and enabled
 * privileges. Local names connect without credentials, and any other machine gets the given user,
 * password and an NTLM domain authority.
 */
using System;
using System.Management;

namespace Zenbevel.Net
{
   public static class ManagementScopeProvider
   {
      public static ManagementScope GetScope(string machineName, string username, string password, string domain)
      {
         ManagementScope ms = null;
         ConnectionOptions co = null;

         try
         {
            // Prepare the connection options
            co = new ConnectionOptions();
            co.Impersonation = ImpersonationLevel.Impersonate;
            co.EnablePrivileges = true;

            // If the machine name is local then do not supply the login informatiion
            if (machineName.ToUpper() == Environment.MachineName.ToUpper() || machineName == "." || machineName.ToUpper() == "LOCALHOST")
            {
               ms = new ManagementScope(@"\\.\root\CIMV2", co);
            }
            else
            {
               co.Username = username;
               co.Password = password;
               co.Authority = "ntlmdomain:" + domain;

               ManagementPath mp = new ManagementPath(@"\\" + machineName + @"\root\CIMV2");
               ms = new ManagementScope(mp, co);
            }

            ms.Connect();
            return ms;
         }
         catch (Exception e)
         {
            throw e;
         }
      }
   }
}
