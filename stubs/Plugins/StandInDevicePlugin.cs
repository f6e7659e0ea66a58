// STAND-IN: the real device plug-ins (printers, key cutters, fiscal machines, card readers) drive
// hardware that this project does not hold. Each stand-in works its commands one at a time on a
// stand-in device that writes the command's data to a file in a folder per device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using TelteRo.Modularity;
using TelteRo.Modularity.Commands;

namespace TelteRo.Modules
{
    /// <summary>
    /// A command goes Scheduled, Processing, then Done, or Failed with an error message when it has
    /// no data; a queued one can be Canceled. Done and Canceled commands are reported once more
    /// with IsRemoved set and then forgotten; an id taken once is not taken again.
    /// </summary>
    public abstract class StandInDevicePlugin : IPlugin
    {
        private readonly object syncRoot = new object();
        private readonly List<PluginCommand> commands = new List<PluginCommand>();
        private readonly Queue<PluginCommand> queue = new Queue<PluginCommand>();
        private readonly HashSet<string> takenIds = new HashSet<string>();
        private bool isWorking;

        protected StandInDevicePlugin(string deviceTypeName)
        {
            this.DeviceTypeName = deviceTypeName;
        }

        public event EventHandler<ReadOnlyPluginCommandEventArgs> CommandsChanged;

        public string DeviceTypeName { get; }

        /// <summary>
        /// The folder that holds a folder per device of this type.
        /// </summary>
        public string DevicesDirectoryPath => Path.Combine(Path.GetTempPath(), "TelteRo", "Devices", this.DeviceTypeName);

        public ReadOnlyPluginCommand[] GetCommands()
        {
            lock (this.syncRoot)
            {
                return this.commands.Select(c => c.ReadOnly).ToArray();
            }
        }

        public bool TakeCommand(PluginCommand command)
        {
            lock (this.syncRoot)
            {
                if (this.takenIds.Add(command.Id) == false)
                {
                    return false;
                }

                command.State = PluginCommandState.Scheduled;
                this.commands.Add(command);
                this.queue.Enqueue(command);
            }

            // Reported before the work starts, so that Scheduled comes before Processing.
            this.Report(command);
            lock (this.syncRoot)
            {
                if (this.isWorking == false)
                {
                    this.isWorking = true;
                    Task.Run(() => this.Work());
                }
            }

            return true;
        }

        public bool TryCancelCommand(string commandId)
        {
            PluginCommand command;
            lock (this.syncRoot)
            {
                command = this.commands.FirstOrDefault(c => c.Id == commandId && c.State == PluginCommandState.Scheduled);
                if (command == null)
                {
                    return false;
                }

                command.State = PluginCommandState.Canceled;
            }

            this.Report(command);
            this.Forget(command);
            return true;
        }

        public void ClearCommands()
        {
            lock (this.syncRoot)
            {
                this.commands.Clear();
                this.queue.Clear();
            }
        }

        private void Work()
        {
            while (true)
            {
                PluginCommand command;
                lock (this.syncRoot)
                {
                    if (this.queue.Count == 0)
                    {
                        this.isWorking = false;
                        return;
                    }

                    command = this.queue.Dequeue();
                    if (command.State != PluginCommandState.Scheduled)
                    {
                        continue;
                    }

                    command.State = PluginCommandState.Processing;
                }

                this.Report(command);
                Thread.Sleep(TimeSpan.FromSeconds(1));
                this.Process(command);
            }
        }

        private void Process(PluginCommand command)
        {
            if (string.IsNullOrEmpty(command.Data))
            {
                this.Fail(command, "The command has no data to write.");
                return;
            }

            try
            {
                var deviceDirectory = Path.Combine(this.DevicesDirectoryPath, ToFileName(command.DeviceName));
                Directory.CreateDirectory(deviceDirectory);
                File.WriteAllText(Path.Combine(deviceDirectory, ToFileName(command.Id) + ".txt"), command.Data);
            }
            catch (Exception ex)
            {
                this.Fail(command, ex.Message);
                return;
            }

            command.State = PluginCommandState.Done;
            this.Report(command);
            this.Forget(command);
        }

        private void Fail(PluginCommand command, string errorMessage)
        {
            command.ErrorMessage = errorMessage;
            command.State = PluginCommandState.Failed;
            this.Report(command);
        }

        private void Forget(PluginCommand command)
        {
            lock (this.syncRoot)
            {
                command.IsRemoved = true;
                this.commands.Remove(command);
            }

            this.Report(command);
        }

        private void Report(PluginCommand command)
        {
            this.CommandsChanged.Raise(this, new ReadOnlyPluginCommandEventArgs(command.ReadOnly));
        }

        private static string ToFileName(string name)
        {
            var invalid = Path.GetInvalidFileNameChars();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
