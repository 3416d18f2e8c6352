/*
 * Finds the acrocmd.exe command-line tool through the local machine registry and reports whether
 * it and an agent add-on are installed. GetCommandLinePath reads the "path" value from two places.
 * It tries the Wow6432Node key first and, only when that gives null or empty, the plain key.
 * GetAcrocmdExePath hands that path to every provider and mounter in this namespace as the program
 * to run. IsInstalled also checks that the path points to an existing file named acrocmd.exe,
 * ignoring case.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Zenbevel.CommandLine
{
    public static class AcrocmdInfo
    {
        public static bool IsInstalled()
        {
            string path = GetCommandLinePath();
            if (!String.IsNullOrEmpty(path))
            {
                FileInfo fileInfo = new FileInfo(path);
                // A path to an existing file with any other name still returns false.
                return fileInfo.Exists && fileInfo.Name.Equals(AcrocmdName, StringComparison.InvariantCultureIgnoreCase);
            }
            return false;
        }

        public static bool IsARSAddonInstalled()
        {
            string arsregKey = @"SOFTWARE\Zenbevel\ArsAgent\Settings";
            RegistryKey keyArs = Registry.LocalMachine.OpenSubKey(arsregKey);
            // Only the presence of the key counts; no value under it is read.
            return keyArs != null ? true : false;
        }

        public static string GetAcrocmdExePath()
        {
            return GetCommandLinePath();
        }

        private static string GetCommandLinePath()
        {
            // An empty result here is not final; it falls through to the plain key below.
            string path = GetCommandLinePath(GetCommandLineKeyX64());
            if (!String.IsNullOrEmpty(path))
            {
                return path;
            }
            return GetCommandLinePath(GetCommandLineKeyX86());
        }

        private static string GetCommandLinePath(string commandLineKey)
        {
            // Opens the local HKLM as OpenRemoteBaseKey(hive, "") did; Mono does not implement that call.
            using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                if (hklm != null)
                {
                    using (RegistryKey zenbevelKey = hklm.OpenSubKey(commandLineKey))
                    {
                        if (zenbevelKey != null)
                        {
                            // Gives null when the value is missing or is not a string; callers
                            // treat that like the empty string returned when the key is absent.
                            return zenbevelKey.GetValue("path") as String;
                        }
                    }
                }
            }
            return String.Empty;
        }

        private static string GetCommandLineKeyX86()
        {
            return @"SOFTWARE\Zenbevel\Cli";
        }

        private static string GetCommandLineKeyX64()
        {
            return @"SOFTWARE\Wow6432Node\Zenbevel\Cli";
        }

        #region Private fields

        private static string AcrocmdName = "acrocmd.exe";

        #endregion Private fields
    }
}
