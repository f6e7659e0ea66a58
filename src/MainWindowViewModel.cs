/*
 * Backs the main window by mirroring the broker's login and download state and keeping a device
 * command list in step with the commands that the broker's plugins report. When the broker reports
 * a failed login, it raises ConnectorTokenRequested. Setting Broker moves every subscription from
 * the old broker and its plugin manager to the new one and rebuilds the list. Most broker and
 * plugin events reach the view-model properties through GuiSync.SyncCall. Each command view
 * model's cancel request is routed back to the plugin registered for its device type.
 */
using System;
using System.Linq;
using System.Windows.Input;
using TelteRo.CommandList;
using TelteRo.CommandsGrid;
using TelteRo.Logging;
using TelteRo.Modularity;
using TelteRo.Modularity.Commands;
using TelteRo.MVVM;

namespace TelteRo
{
	public class MainWindowViewModel : ViewModelBase
	{
		private readonly CommandListViewModel commands;
		private readonly DeviceCommandListViewModel commandList;

		private Broker broker;
		private CustomLoggerViewModel customLoggerViewModel;
		private bool devControlsVisible;
		private bool isLoggedIn;
		private bool isDownloadingCommands;
		private ICommand refreshCommand;

		public MainWindowViewModel(PluginManager pluginManager, Broker broker)
		{
			Check.ThrowIfArgIsNull(pluginManager, nameof(pluginManager));
			Check.ThrowIfArgIsNull(broker, nameof(broker));

			// The list must exist before Broker is assigned, because the Broker setter calls
			// RefreshCommands, which clears CommandList.
			this.commandList = new DeviceCommandListViewModel();

			this.Broker = broker;
			// This copies the login state once, and IsLoggedInChanged keeps it in step afterwards.
			this.IsLoggedIn = this.Broker.IsLoggedIn;
			this.commands = new CommandListViewModel(pluginManager);
		}

		public event EventHandler ConnectorTokenRequested;

		public CommandListViewModel Commands => this.commands;

		public Broker Broker
		{
			get => this.broker;
			set
			{
				// Reassigning the same broker does nothing, so handlers are not attached twice and
				// the list is not rebuilt needlessly.
				if (this.broker != value)
				{
					this.UnsubscribeBrokerAndPluginManagerEvents(this.broker);
					this.broker = value;
					this.SubscribeBrokerAndPluginManagerEvents(value);
					this.RefreshCommands();
				}
			}
		}

		public CustomLoggerViewModel CustomLoggerViewModel => this.customLoggerViewModel ?? (this.customLoggerViewModel = new CustomLoggerViewModel());

		public DeviceCommandListViewModel CommandList => this.commandList;

		public bool DevControlsVisible
		{
			get => this.devControlsVisible;
			set => this.SetPropertyField(ref this.devControlsVisible, value, nameof(this.DevControlsVisible));
		}

		public bool IsLoggedIn
		{
			get => this.isLoggedIn;
			set => this.SetPropertyField(ref this.isLoggedIn, value, nameof(this.IsLoggedIn));
		}

		public bool IsDownloadingCommands
		{
			get => this.isDownloadingCommands;
			set => this.SetPropertyField(ref this.isDownloadingCommands, value, nameof(this.IsDownloadingCommands));
		}

		public ICommand RefreshCommand => this.refreshCommand ?? (this.refreshCommand = new RelayCommand(this.RefreshCommandsDeep));

		private void Broker_IsLoggedInChanged(object sender, ValueChangeEventArgs<bool> e) => GuiSync.SyncCall(() => this.IsLoggedIn = e.NewValue);

		private void Broker_IsDownloadingCommandsChanged(object sender, EventArgs e)
		{
			// The value is read when the event fires and is captured before being handed to
			// GuiSync.SyncCall, so the broker is not read again later.
			var isDownloading = this.broker.IsDownloadingCommands;

			GuiSync.SyncCall(() => this.IsDownloadingCommands = isDownloading);
		}

		private void CommandVM_CancelCommandRequested(object sender, EventArgs args)
		{
			// The cast throws for any sender that is not a DeviceCommandViewModel.
			var command = (DeviceCommandViewModel)sender;
			this.Broker.Plugins.FindPluginByDeviceType(command.DeviceTypeName)
				.IfDefined(p => p.TryCancelCommand(command.Id));
		}

		private void Plugins_CommandsChanged(object sender, ReadOnlyPluginCommandEventArgs e) => GuiSync.SyncCall(() => this.UpdateOrCreateCommands(e.Commands));

		private void RefreshCommands()
		{
			// Yields no commands when there is no broker or no plugin manager.
			var commands = this.Broker?.Plugins?.IfDefined(p => p.GetLoadedPlugins().SelectMany(lp => lp.GetCommands()).ToArray()) ?? new ReadOnlyPluginCommand[0];
			// Clearing first makes the list hold exactly the currently loaded commands instead of
			// merging them with stale entries.
			this.CommandList.Clear();
			this.UpdateOrCreateCommands(commands);
		}

		private void Plugins_CommandsCleared(object sender, EventArgs e) => this.RefreshCommands();

		private void RefreshCommandsDeep()
		{
			this.RefreshCommands();
			// The local list is rebuilt from the already loaded commands before the broker is
			// asked to download them again.
			this.Broker.ForceDownloadCommands();
		}

		private void SubscribeBrokerAndPluginManagerEvents(Broker broker)
		{
			if (broker != null)
			{
				broker.IsLoggedInChanged += this.Broker_IsLoggedInChanged;
				broker.IsDownloadingCommandsChanged += this.Broker_IsDownloadingCommandsChanged;
				broker.LoginFailed += this.Broker_LoginFailed;

				var plugins = broker.Plugins;
				// The broker events stay attached without a plugin manager, and only the command
				// events are skipped.
				if (plugins == null)
					return;

				plugins.CommandsChanged += this.Plugins_CommandsChanged;
				plugins.CommandsCleared += this.Plugins_CommandsCleared;
			}
		}

		private void UnsubscribeBrokerAndPluginManagerEvents(Broker broker)
		{
			if (broker != null)
			{
				broker.IsLoggedInChanged -= this.Broker_IsLoggedInChanged;
				broker.IsDownloadingCommandsChanged -= this.Broker_IsDownloadingCommandsChanged;
				broker.LoginFailed -= this.Broker_LoginFailed;

				var plugins = broker.Plugins;
				plugins.IfDefined(p =>
				{
					p.CommandsChanged -= this.Plugins_CommandsChanged;
					p.CommandsCleared -= this.Plugins_CommandsCleared;
				});
			}
		}

		/// <summary>
		/// A failed login is surfaced as a request for a connector token, with this view model as
		/// the sender.
		/// </summary>
		private void Broker_LoginFailed(object sender, EventArgs e) => this.ConnectorTokenRequested.Raise(this, EventArgs.Empty);

		/// <summary>
		/// A null array throws here; RefreshCommands passes an empty one when Plugins is null.
		/// </summary>
		private void UpdateOrCreateCommands(ReadOnlyPluginCommand[] commands)
		{
			foreach (var command in commands)
			{
				var commandVM = this.CommandList.UpdateOrCreateCommand(command);

				if (!command.IsRemoved)
				{
					// Removing the handler before adding it keeps exactly one subscription when
					// the same command is updated many times, and removed commands are not hooked.
					commandVM.CancelCommandRequested -= this.CommandVM_CancelCommandRequested;
					commandVM.CancelCommandRequested += this.CommandVM_CancelCommandRequested;
				}
			}
		}
	}
}
