/*
 * Builds a PluginManager and a MainWindowViewModel for each test, hands commands straight to
 * plug-ins through Hand, and then polls the view model's device tree and command grid while
 * plug-in threads work the commands. FindCommand walks device types, devices and commands over
 * array copies. WaitUntil retries reads that meet a collection change from another thread.
 * FailingPlugin is a nested public plug-in whose constructor throws, so discovery is expected to
 * report its exception while it still loads the other plug-ins.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using TelteRo.CommandList;
using TelteRo.Modularity;
using TelteRo.Modularity.Commands;
using TelteRo.Modules.PrintingModule;
using Xunit;

namespace TelteRo.Tests
{
    /// <summary>
    /// The plug-ins' commands on the main window, joined as App.InitConnector joins them.
    /// </summary>
    public class CommandListTests
    {
        private readonly PluginManager plugins = new PluginManager();
        /// <summary>
        /// Receives the exceptions from plug-ins that could not be created.
        /// </summary>
        private readonly IList<Exception> loadExceptions;
        private readonly MainWindowViewModel viewModel;

        public CommandListTests()
        {
            // As App.TouchReferencedAssemblies does, so that discovery finds the plug-ins' assembly.
            Assert.NotNull(typeof(PrintingPlugin).Assembly);
            this.plugins.DiscoverAndLoadAllPlugins(out this.loadExceptions);
            this.viewModel = new MainWindowViewModel(this.plugins, new Broker { Plugins = this.plugins });
        }

        [Fact]
        public void FailingPluginComesBackWhileTheOthersLoad()
        {
            // Under Mono the app's own window types do not load either; that comes back too.
            Assert.Equal("no device here", Assert.Single(this.loadExceptions.OfType<InvalidOperationException>()).Message);
            // Four device types load; FailingPlugin is missing because its constructor threw.
            Assert.Equal(
                new[] { "CardReader", "FiscalMachine", "KeyCutter", "Printer" },
                this.plugins.GetLoadedPlugins().Select(p => p.DeviceTypeName).OrderBy(n => n));
            Assert.IsType<PrintingPlugin>(this.plugins.FindPluginByDeviceType("Printer"));
        }

        /// <summary>
        /// A broker without a plug-in manager gives an empty list, not an exception.
        /// </summary>
        [Fact]
        public void BrokerWithoutPluginsGivesEmptyList()
        {
            // Unlike the field's broker, this one has no Plugins set.
            var viewModel = new MainWindowViewModel(this.plugins, new Broker());

            Assert.Empty(viewModel.CommandList.DeviceTypes);
        }

        [Fact]
        public void CommandShowsUnderItsDeviceAndLeavesWhenDone()
        {
            // The command must first appear under Printer and "Front desk". Once Done, it must
            // leave both the list and the plug-in.
            var command = this.Hand("Printer", "receipt");

            WaitUntil(() => this.FindCommand(command.Id) != null);
            var deviceType = Assert.Single(this.viewModel.CommandList.DeviceTypes);
            Assert.Equal("Printer", deviceType.Name);
            Assert.Equal("Front desk", Assert.Single(deviceType.Devices).Name);

            WaitUntil(() => command.State == PluginCommandState.Done);
            WaitUntil(() => this.viewModel.CommandList.DeviceTypes.Count == 0);
            Assert.Empty(this.plugins.GetCommands());
        }

        [Fact]
        public void CancelledQueuedCommandIsCanceledInItsPlugin()
        {
            // The first command must reach Processing before the second is handed in, so the
            // second stays queued behind it.
            var working = this.Hand("KeyCutter", "key 1");
            WaitUntil(() => this.FindCommand(working.Id)?.State == PluginCommandState.Processing);
            var queued = this.Hand("KeyCutter", "key 2");

            // Cancelling a queued command is expected to set Canceled and remove it from the list
            // at once, while the working command still finishes.
            this.FindCommand(queued.Id).CancelCommand.Execute(null);

            Assert.Equal(PluginCommandState.Canceled, queued.State);
            Assert.Null(this.FindCommand(queued.Id));
            WaitUntil(() => working.State == PluginCommandState.Done);
        }

        [Fact]
        public void FailedCommandStaysWithErrorsUntilDismissed()
        {
            // With null data the command is expected to fail, and the error marks both its device
            // and its device type.
            var command = this.Hand("FiscalMachine", null);

            WaitUntil(() => command.State == PluginCommandState.Failed);
            WaitUntil(() => this.viewModel.CommandList.DeviceTypes.SingleOrDefault()?.HasErrors == true);
            var deviceType = this.viewModel.CommandList.DeviceTypes.Single();
            Assert.True(deviceType.Devices.Single().HasErrors);
            Assert.NotEmpty(command.ErrorMessage);

            // On a failed command, cancel only dismisses it: the row goes but the state stays
            // Failed.
            this.FindCommand(command.Id).CancelCommand.Execute(null);

            Assert.Empty(this.viewModel.CommandList.DeviceTypes);
            Assert.Equal(PluginCommandState.Failed, command.State);
        }

        [Fact]
        public void CommandsGridMergesAndOrdersRows()
        {
            // This command is handed in first with sequence 1 but created later. The next one has
            // sequence 2, an earlier CreatedUtc and null data.
            var later = this.Hand("CardReader", "pay 1", "2026-01-02T10:00:00Z", 1);
            WaitUntil(() => this.FindCommand(later.Id)?.State == PluginCommandState.Processing);
            var earlier = this.Hand("CardReader", null, "2026-01-01T10:00:00Z", 2);
            var items = this.viewModel.Commands.Items;

            WaitUntil(() => items.Count == 2);
            // The grid lists the earlier-created command first, the reverse of both the hand-in
            // order and the sequence numbers.
            Assert.Equal(new[] { earlier.Id, later.Id }, items.Select(i => i.Id));

            var row = items.Single(i => i.Id == later.Id);
            var refreshed = new List<string>();
            ((INotifyPropertyChanged)row).PropertyChanged += (s, e) => refreshed.Add(e.PropertyName);
            // An empty property name means that all of the row's properties were refreshed. The
            // wait goes on until the row has also moved past Scheduled.
            WaitUntil(() => refreshed.Contains(string.Empty) && row.State != PluginCommandState.Scheduled);

            WaitUntil(() => items.All(i => i.Id != later.Id));
            // The remaining row wraps the very ReadOnly object of its command.
            Assert.Same(earlier.ReadOnly, Assert.Single(items).SourceModel);

            // The remaining command is expected to report CanRemove as false, yet its remove
            // request still empties the grid.
            Assert.False(items.Single().CanRemove);
            items.Single().RequestRemoveCommand.Execute(null);
            Assert.Empty(items);
        }

        /// <summary>
        /// Every command goes to "Front desk". The second TakeCommand with the same command must be
        /// refused, so each call also checks that duplicates are rejected.
        /// </summary>
        private PluginCommand Hand(string deviceType, string data, string createdUtc = null, int sequenceNumber = 0)
        {
            var command = new PluginCommand
            {
                Id = Guid.NewGuid().ToString(),
                DeviceTypeName = deviceType,
                DeviceName = "Front desk",
                DisplayName = "Command " + sequenceNumber,
                Data = data,
                CreatedUtc = createdUtc,
                SequenceNumber = sequenceNumber,
            };
            Assert.True(this.plugins.FindPluginByDeviceType(deviceType).TakeCommand(command));
            Assert.False(this.plugins.FindPluginByDeviceType(deviceType).TakeCommand(command));
            return command;
        }

        private DeviceCommandViewModel FindCommand(string id)
        {
            // ToArray copies each level, so that the walk does not enumerate a live collection.
            // Returns null when the id is not listed.
            return this.viewModel.CommandList.DeviceTypes.ToArray()
                .SelectMany(t => t.Devices.ToArray())
                .SelectMany(d => d.Commands.ToArray())
                .SingleOrDefault(c => c.Id == id);
        }


        /// <summary>
        /// The view models change on the plug-ins' threads here (no UI thread to hand them to), so
        /// a read that meets a change is tried again.
        /// </summary>
        private static void WaitUntil(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (Try(condition) == false)
            {
                // Unlike the helper in AutoUpdateTests, this one fails the test when time runs
                // out.
                Assert.True(DateTime.UtcNow < deadline, "The condition was not met in time.");
                Thread.Sleep(20);
            }
        }

        private static bool Try(Func<bool> condition)
        {
            try
            {
                return condition();
            }
            catch (InvalidOperationException)
            {
                // A collection changed during enumeration throws InvalidOperationException, which
                // counts as not met yet.
                return false;
            }
        }

        /// <summary>
        /// A plug-in whose device is missing: it fails while it loads.
        /// </summary>
        public class FailingPlugin : IPlugin
        {
            public FailingPlugin() => throw new InvalidOperationException("no device here");

            /// <summary>
            /// Never raises, because the empty accessors keep no handlers.
            /// </summary>
            public event EventHandler<ReadOnlyPluginCommandEventArgs> CommandsChanged { add { } remove { } }

            public string DeviceTypeName => null;

            public ReadOnlyPluginCommand[] GetCommands() => null;

            public bool TakeCommand(PluginCommand command) => false;

            public bool TryCancelCommand(string commandId) => false;

            public void ClearCommands()
            {
            }
        }
    }
}
