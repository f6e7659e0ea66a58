using System.IO;

namespace TelteRo.InstallUtil
{
    /// <summary>
    /// The installing flag: a file in the application root folder that the installer keeps while
    /// it installs, so that the guard process is not started again meanwhile.
    /// </summary>
    public static class InstallHelper
    {
        public const string InstallingFlagFileName = "installing.flag";

        public static bool IsInstallingFlagOn(string rootDir)
        {
            return File.Exists(Path.Combine(rootDir, InstallingFlagFileName));
        }

        public static void SetInstallingFlag(string rootDir, bool on)
        {
            var flagPath = Path.Combine(rootDir, InstallingFlagFileName);
            if (on)
            {
                Directory.CreateDirectory(rootDir);
                File.WriteAllText(flagPath, string.Empty);
            }
            else
            {
                File.Delete(flagPath);
            }
        }
    }
}
