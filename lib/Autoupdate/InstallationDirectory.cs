using System.IO;
using System.Reflection;

namespace TelteRo.Autoupdate
{
    public static class InstallationDirectory
    {
        /// <summary>
        /// The folder above the app's own folder, which holds a folder per installed version.
        /// </summary>
        public static string GetExplicitApplicationRootDirectory()
        {
            return Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location));
        }
    }
}
