/*
 * Carries the command views a plug-in reported; params lets a single view be passed without an
 * array.
 */
using System;

namespace TelteRo.Modularity.Commands
{
    public class ReadOnlyPluginCommandEventArgs : EventArgs
    {
        public ReadOnlyPluginCommandEventArgs(params ReadOnlyPluginCommand[] commands)
        {
            this.Commands = commands;
        }

        public ReadOnlyPluginCommand[] Commands { get; }
    }
}
