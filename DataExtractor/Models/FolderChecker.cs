/*
 * Decides whether a folder path is on a network share: a path starting with a slash counts,
 * otherwise its root drive's type decides.
 */
using System;
using System.IO;

namespace DataExtractor.Models
{
    public static class FolderChecker
    {
        public static bool IsNetworkPath(string path)
        {
            // A leading slash or backslash, as in a UNC share path, returns true before any drive
            // lookup.
            if (path.StartsWith("/") || path.StartsWith("\\"))
                return true;

            var pathRoot = System.IO.Path.GetPathRoot(path);
            var driveInfo = new DriveInfo(pathRoot);

            return driveInfo.DriveType == DriveType.Network;
        }
    }
}
