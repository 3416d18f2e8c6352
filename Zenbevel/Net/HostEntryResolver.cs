/*
 * Resolves a host name through DNS and returns null instead of throwing when resolution fails for
 * any reason, including a null name.
 */
using System;
using System.Net;

namespace Zenbevel.Net
{
   public static class HostEntryResolver
   {
      public static IPHostEntry TryResolve(string hostName)
      {
         IPHostEntry hostEntry = null;
         try
         {
            hostEntry = Dns.GetHostEntry(hostName);
         }
         catch (Exception)
         {
            //do nothing, work with null.
         }
         return hostEntry;
      }
   }
}
