using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

using TelteRo.Linq;
using TelteRo.MVVM;
using TelteRo.Modularity.Commands;

namespace TelteRo.CommandList
{
	/// <summary>
	/// A view model used to render one device on the screen.
	/// </summary>
	public class DeviceViewModel : ViewModelBase
	{
		private string name;
		private bool hasErrors;
		private ObservableCollection<DeviceCommandViewModel> commands;

		/// <summary>
		/// Gets or sets the name of the device.
		/// </summary>
		public string Name
		{
			get
			{
				return this.name;
			}
			set
			{
				SetPropertyField(ref this.name, value, "Name");
			}
		}

		/// <summary>
		/// Gets or sets if a device had errors
		/// </summary>
		public bool HasErrors
		{
			get
			{
				return this.hasErrors;
			}
			set
			{
				SetPropertyField(ref this.hasErrors, value, this.OnHasErrorChanged, "HasErrors");
			}
		}

		/// <summary>
		/// Gets a collection of all the commands of given device.
		/// </summary>
		public ObservableCollection<DeviceCommandViewModel> Commands
		{
			get
			{
				if (this.commands == null)
				{
					this.commands = new ObservableCollection<DeviceCommandViewModel>();
					this.commands.CollectionChanged += this.CommandsCollectionChanged;
				}
				return this.commands;
			}
		}

		/// <summary>
		/// Raised when the device should be removed from the collection.
		/// </summary>
		public event EventHandler RemoveDeviceRequested;
		/// <summary>
		/// Raised when the device has errors.
		/// </summary>
		public event EventHandler<ValueChangeEventArgs<bool>> HasErrorsChanged;

		/// <summary>
		/// Updates the given command, or creates a new one and adds it to the <see cref="Commands" />collection.
		/// </summary>
		/// <param name="cmd">The command to be updated or created.</param>
		public DeviceCommandViewModel UpdateOrCreateCommand(ReadOnlyPluginCommand cmd)
		{
			// Commands are matched by Id within this device, and the first match wins.
			var command = this.Commands.FirstOrDefault(x => x.Id == cmd.Id);
			if (command == null)
			{
				// State is set before the command is added and hooked. For a new command,
				// HasErrors is therefore recomputed by the Add notification, not by the state
				// event.
				command = new DeviceCommandViewModel
						  {
							  Id = cmd.Id,
							  Name = cmd.DisplayName,
							  State = cmd.State,
							  SequenceNumber = cmd.SequenceNumber,
							  DeviceTypeName = cmd.DeviceTypeName,
						  };
				this.Commands.Add(command);
			}
			else
			{
				// Only State is refreshed for an existing command. Name, sequence number and type
				// name keep their first values. A Done or Canceled state removes the command
				// through its own event.
				command.State = cmd.State;
			}

			// A removed command is dropped even if it was only just added, so the returned view
			// model may already be out of Commands. If it was the last command, the device and
			// possibly its type are removed too.
			if (cmd.IsRemoved)
			{
				command.RaiseRemoveCommandRequested();
			}
			return command;
		}

		/// <summary>
		/// Handles the <see cref="INotifyCollectionChanged.CollectionChanged" /> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="args">The event args.</param>
		private void CommandsCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
		{
			// device view model should be removed when it doesn't have any commands assigned
			if (this.Commands.Count < 1)
			{
				// Asks the type to drop this device once its last command is gone. The type in
				// turn drops itself when it has no devices left.
				this.RemoveDeviceRequested.Raise(this, EventArgs.Empty);
			}

			if (args.OldItems != null)
			{
				var oldViewModels = args.OldItems.Cast<DeviceCommandViewModel>();
				this.UnhookCommands(oldViewModels);
			}

			if (args.NewItems != null)
			{
				var newViewModels = args.NewItems.Cast<DeviceCommandViewModel>();
				this.HookCommands(newViewModels);
			}

			this.RecomputeHasErrorsProperty();
		}

		/// <summary>
		/// Raises the <see cref="HasErrorsChanged" /> event.
		/// </summary>
		/// <param name="args">The arguments.</param>
		private void OnHasErrorChanged(ValueChangeEventArgs<bool> args)
		{
			this.HasErrorsChanged.Raise(this, args);
		}

		/// <summary>
		/// Removes the listeners for common events.
		/// </summary>
		/// <param name="oldItems">The old items.</param>
		private void UnhookCommands(IEnumerable<DeviceCommandViewModel> oldItems)
		{
			if (oldItems != null)
			{
				foreach (var item in oldItems)
				{
					item.RemoveCommandRequested -= DeviceCommandViewModelRemoveCommandRequested;
					item.CommandStateChanged -= this.DeviceCommandViewModel_CommandStateChanged;
				}
			}
		}

		/// <summary>
		/// Hooks listeners to common events.
		/// </summary>
		/// <param name="newItems">The new items.</param>
		private void HookCommands(IEnumerable<DeviceCommandViewModel> newItems)
		{
			if (newItems != null)
			{
				foreach (var item in newItems)
				{
					item.RemoveCommandRequested += DeviceCommandViewModelRemoveCommandRequested;
					item.CommandStateChanged += this.DeviceCommandViewModel_CommandStateChanged;
				}
			}
		}

		/// <summary>
		/// Handles the <see cref="DeviceCommandViewModel.RemoveCommandRequested" /> event
		/// </summary>
		private void DeviceCommandViewModelRemoveCommandRequested(object sender, EventArgs e)
		{
			(sender as DeviceCommandViewModel).IfDefined(c => this.commands.Remove(c));
		}

		/// <summary>
		/// Handles the <see cref="DeviceCommandViewModel.CommandStateChanged" /> event
		/// </summary>
		private void DeviceCommandViewModel_CommandStateChanged(
			object sender, 
			ValueChangeEventArgs<PluginCommandState> args)
		{
			this.RecomputeHasErrorsProperty();
		}

		/// <summary>
		/// Recompute the HasErrors property based on the commands state.
		/// </summary>
		private void RecomputeHasErrorsProperty()
		{
			// A device is flagged while any of its commands is Failed. Failed commands stay until
			// the user dismisses them.
			this.HasErrors = this.Commands.Any(x => x.State == PluginCommandState.Failed);
		}
	}
}
