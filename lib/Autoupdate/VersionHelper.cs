using System;
using System.IO;
using System.Linq;

namespace TelteRo.Autoupdate
{
    public static class VersionHelper
    {
        /// <summary>
        /// The highest version among the root folder's subfolders named as versions, or null.
        /// The root is <see cref="InstallationDirectory.GetExplicitApplicationRootDirectory"/> unless given.
        /// </summary>
        public static Version FindNewestInstalledVersion(string rootDirectoryPath = null)
        {
            var root = rootDirectoryPath ?? InstallationDirectory.GetExplicitApplicationRootDirectory();
            // Max skips the nulls and gives null for no version.
            return Directory.GetDirectories(root)
                .Select(path => Version.TryParse(Path.GetFileName(path), out var version) ? version : null)
                .Max();
        }
    }
}
