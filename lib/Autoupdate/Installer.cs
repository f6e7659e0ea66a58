using System;
using System.IO;
using System.IO.Compression;
using log4net;
using TelteRo.InstallUtil;

namespace TelteRo.Autoupdate
{
    /// <summary>
    /// Unpacks an update package into a folder named by its version under the application root.
    /// </summary>
    public class Installer
    {
        public event EventHandler<UpdatePackageInstallResultEventArgs> InstallEnded;

        private ILog Log
        {
            get { return LogManager.GetLogger(this.GetType()); }
        }

        public string ApplicationRootDirectoryPath { get; set; }

        public string DownloadDirectoryPath { get; set; }

        /// <summary>
        /// Installs under the installing flag and raises <see cref="InstallEnded"/>, failed or not.
        /// </summary>
        internal void Install(string packageFilePath, Version packageVersion)
        {
            var result = new UpdatePackageInstallResult { PackageVersion = packageVersion };
            var root = this.ApplicationRootDirectoryPath;
            try
            {
                InstallHelper.SetInstallingFlag(root, true);
                // Unpacked beside the target first and moved at the end, so that a package that
                // fails half-way never leaves a folder named by its version.
                var targetPath = Path.Combine(root, packageVersion.ToString());
                var unpackPath = targetPath + ".unpacking";
                if (Directory.Exists(unpackPath))
                {
                    Directory.Delete(unpackPath, true);
                }

                ZipFile.ExtractToDirectory(packageFilePath, unpackPath);
                Directory.Move(unpackPath, targetPath);
                result.Succeeded = true;
            }
            catch (Exception ex)
            {
                this.Log.LogError(ex, "Installing update package failed.", packageVersion);
            }
            finally
            {
                InstallHelper.SetInstallingFlag(root, false);
            }

            this.InstallEnded.Raise(this, new UpdatePackageInstallResultEventArgs { Result = result });
        }
    }
}
