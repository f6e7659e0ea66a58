namespace TelteRo.Modularity.Commands
{
    /// <summary>
    /// A read-only view of a plug-in's live command: every read gives the command's current value,
    /// and the command has only this one view.
    /// </summary>
    public sealed class ReadOnlyPluginCommand
    {
        private readonly PluginCommand command;

        internal ReadOnlyPluginCommand(PluginCommand command)
        {
            this.command = command;
        }

        public string Id => this.command.Id;

        public string DisplayName => this.command.DisplayName;

        public string DeviceName => this.command.DeviceName;

        public string DeviceTypeName => this.command.DeviceTypeName;

        public int SequenceNumber => this.command.SequenceNumber;

        public bool IsRemoved => this.command.IsRemoved;

        public PluginCommandState State => this.command.State;

        public string ErrorMessage => this.command.ErrorMessage;

        public string CreatedUtc => this.command.CreatedUtc;
    }
}
