/*
 * Checks whether a folder can be read or written by passing the call to the native checker. With
 * no credentials it passes empty domain, user and password strings; otherwise it splits the user
 * name into domain and user and adds the password.
 */
using System.Net;
using Zenbevel.Native;

namespace DataExtractor.Models
{
    class PermissionChecker
    {
        public static bool IsFolderWriteAccessible(string path, NetworkCredential credentials)
        {
            if (credentials == null)
            {
                return Zenbevel.Native.PermissionChecker.CheckFolderWriteAccessibility(path, "", "", "");
            }

            // A name such as "DOM\ann" or "ann@dom" is split so that Item1 is the domain and Item2
            // the user name.
            var userLogin = Tools.ParseUserPathIntoDomainAndUserName(credentials.UserName);

            return Zenbevel.Native.PermissionChecker.CheckFolderWriteAccessibility(path, userLogin.Item1, userLogin.Item2, credentials.Password);
        }

        public static bool IsFolderReadAccessible(string path, NetworkCredential credentials)
        {
            if (credentials == null)
            {
                return Zenbevel.Native.PermissionChecker.CheckFolderReadAccessibility(path, "", "", "");
            }

            var userLogin = Tools.ParseUserPathIntoDomainAndUserName(credentials.UserName);

            return Zenbevel.Native.PermissionChecker.CheckFolderReadAccessibility(path, userLogin.Item1, userLogin.Item2, credentials.Password);
        }
    }
}
