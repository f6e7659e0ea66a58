/*
 * Outcome of one package install and the version tried, carried to handlers inside event
 * arguments.
 */
using System;

namespace TelteRo.Autoupdate
{
    public class UpdatePackageInstallResult
    {
        public bool Succeeded { get; set; }

        public Version PackageVersion { get; set; }
    }

    public class UpdatePackageInstallResultEventArgs : EventArgs
    {
        public UpdatePackageInstallResult Result { get; set; }
    }
}
