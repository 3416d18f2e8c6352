/*
 * Compares hosts by resolving both names through DNS and checking for any shared IP address. It
 * uses that test to tell whether a name refers to this machine.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Zenbevel.Net
{
   public static class HostEntry
   {
      public static bool IsTheSameHost(string left, string right)
      {
         foreach (IPAddress li in Dns.GetHostAddresses(left))
             foreach (IPAddress ri in Dns.GetHostAddresses(right))
                if (li.Equals(ri))
                    return true;
         return false;
      }

      public static bool IsLocalHost(string host)
      {
          // The resolvability check runs first, so an unknown name returns false instead of
          // throwing SocketException from the lookups below.
          return IsRecognizedHostName(host) &&
              (IsTheSameHost(host, "localhost") || IsTheSameHost(host, Dns.GetHostName()));
      }

      public static bool IsRecognizedHostName(string host)
      {
         try
         {
            Dns.GetHostAddresses(host);
            return true;
         }
         catch (SocketException)
         {
            return false;
         }
      }
   }
}
