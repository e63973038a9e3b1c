/*
 * Folder helpers for local files and Office trust settings: CreateFolder creates a folder only
 * when the name is non-empty and the folder does not exist yet. InTrustedLocation looks through
 * the current user's Office registry key, every version subkey and each of its trusted-location
 * entries, and compares full paths without regard to case.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Welralin.Fnd.Library
{
    public static class WelralinFile
    {
        public static void CreateFolder(string folder)
        {
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Whether a folder is one of an Office application's trusted locations (the user's
        /// Software\Microsoft\Office\N.0\App\Security\Trusted Locations, with their AllowSubfolders flag).
        /// </summary>
        public static bool InTrustedLocation(string application, string folder)
        {
            if (string.IsNullOrEmpty(folder))
                return false;
            // Trailing separators are trimmed and exactly one is added, so "C:\Docs" equals
            // "C:\Docs\" and the prefix test cannot match "C:\Docs" inside "C:\DocsOld\".
            string target = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            using (var office = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Office"))
            {
                if (office == null)
                    return false;
                // Every subkey name is tried as a version; the first match in any of them returns
                // true.
                foreach (string version in office.GetSubKeyNames())
                {
                    using (var locations = office.OpenSubKey(version + @"\" + application + @"\Security\Trusted Locations"))
                    {
                        if (locations == null)
                            continue;
                        foreach (string name in locations.GetSubKeyNames())
                        {
                            using (var location = locations.OpenSubKey(name))
                            {
                                // Entries without a Path value, or with an empty one after
                                // expanding environment variables, are skipped.
                                string path = Environment.ExpandEnvironmentVariables(location?.GetValue("Path") as string ?? string.Empty);
                                if (path.Length == 0)
                                    continue;
                                path = Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                // A missing AllowSubfolders counts as 0, so only the exact folder
                                // matches; with 1, location "C:\T\" also matches "C:\T\A\".
                                bool subfolders = Convert.ToInt32(location.GetValue("AllowSubfolders", 0)) != 0;
                                if (string.Equals(path, target, StringComparison.OrdinalIgnoreCase)
                                    || (subfolders && target.StartsWith(path, StringComparison.OrdinalIgnoreCase)))
                                    return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
