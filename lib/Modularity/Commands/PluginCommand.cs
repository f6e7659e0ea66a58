namespace TelteRo.Modularity.Commands
{
    /// <summary>
    /// A command from the platform for one device, as a plug-in works it. Its one read-only view is
    /// what the plug-in reports.
    /// </summary>
    public class PluginCommand
    {
        public PluginCommand()
        {
            this.ReadOnly = new ReadOnlyPluginCommand(this);
        }

        public string Id { get; set; }

        public string DeviceTypeName { get; set; }

        public string DeviceName { get; set; }

        public string DisplayName { get; set; }

        public int SequenceNumber { get; set; }

        /// <summary>
        /// When the platform created the command, as the platform wrote it.
        /// </summary>
        public string CreatedUtc { get; set; }

        /// <summary>
        /// What the device is to do, as text.
        /// </summary>
        public string Data { get; set; }

        public PluginCommandState State { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// Set on the last report of a command that the plug-in forgets.
        /// </summary>
        public bool IsRemoved { get; set; }

        public ReadOnlyPluginCommand ReadOnly { get; }
    }
}
