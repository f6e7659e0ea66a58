using System;
using TelteRo.Modularity.Commands;

namespace TelteRo.Modularity
{
    /// <summary>
    /// The contract of a device plug-in: it takes the commands for its device type, works them and
    /// reports each change of a command through CommandsChanged. The plug-in manager creates every
    /// non-abstract class that implements it and has a public parameterless constructor.
    /// </summary>
    public interface IPlugin
    {
        event EventHandler<ReadOnlyPluginCommandEventArgs> CommandsChanged;

        string DeviceTypeName { get; }

        ReadOnlyPluginCommand[] GetCommands();

        /// <summary>
        /// Takes a command to work; false when a command with its id was taken before.
        /// </summary>
        bool TakeCommand(PluginCommand command);

        /// <summary>
        /// Cancels a command that is still queued; false when there is none with that id.
        /// </summary>
        bool TryCancelCommand(string commandId);

        /// <summary>
        /// Forgets every command, queued ones included.
        /// </summary>
        void ClearCommands();
    }
}
