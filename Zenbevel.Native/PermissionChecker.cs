/*
 * Decides whether a folder is writable or readable by trying the operation itself. Both public
 * methods pass a probe delegate to Check. When a user is given, Check first connects the folder's
 * share with that account, then runs the probe. Check returns true on success and false on access
 * denial, and cancels any share connection on every exit.
 */
using System;
using System.ComponentModel;
using System.IO;
using Zenbevel.Exceptions.Security;

namespace Zenbevel.Native
{
    /// <summary>
    /// Checks a folder by really writing (or listing) it. With a user name the folder's share is
    /// connected with that account first; an empty user checks as the current identity.
    /// </summary>
    public static class PermissionChecker
    {
        /// <summary>
        /// These are the Win32 codes that WNetAddConnection carries in
        /// Win32Exception.NativeErrorCode.
        /// </summary>
        private const int ERROR_ACCESS_DENIED = 5, ERROR_INVALID_PASSWORD = 86, ERROR_LOGON_FAILURE = 1326;

        public static bool CheckFolderWriteAccessibility(string path, string domain, string user, string password)
        {
            return Check(path, domain, user, password, () =>
            {
                // The random name keeps the probe from overwriting an existing file, so success
                // proves that both creating and deleting a file work.
                string probe = Path.Combine(path, Path.GetRandomFileName());
                System.IO.File.WriteAllBytes(probe, new byte[0]);
                System.IO.File.Delete(probe);
            });
        }

        public static bool CheckFolderReadAccessibility(string path, string domain, string user, string password)
        {
            // The entries themselves are discarded; only the ability to list them matters.
            return Check(path, domain, user, password, () => Directory.GetFileSystemEntries(path));
        }

        private static bool Check(string path, string domain, string user, string password, Action probe)
        {
            WNetAddConnection connection = null;
            try
            {
                if (!string.IsNullOrEmpty(user))
                {
                    try
                    {
                        connection = new WNetAddConnection(path, domain, user, password);
                    }
                    catch (Win32Exception e)
                    {
                        if (e.NativeErrorCode == ERROR_ACCESS_DENIED)
                            return false;
                        // Wrong credentials become a distinct exception that wraps the original,
                        // so callers can tell them apart from missing rights; any other code is
                        // rethrown unchanged.
                        if (e.NativeErrorCode == ERROR_LOGON_FAILURE || e.NativeErrorCode == ERROR_INVALID_PASSWORD)
                            throw new IncorrectCredentialsCheckingWriteAccessibilityException(e);
                        throw;
                    }
                }
                probe();
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                // Only a denial from the probe becomes false; other exceptions, such as a missing
                // folder, propagate.
                return false;
            }
            finally
            {
                // This also runs after the early return false inside the catch.
                if (connection != null)
                    connection.Dispose();
            }
        }
    }
}
