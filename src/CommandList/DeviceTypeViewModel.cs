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
	/// A view model used to render one device type on the screen.
	/// </summary>
	public class DeviceTypeViewModel : ViewModelBase
	{
		private string name;
		private bool hasErrors;
		private ObservableCollection<DeviceViewModel> devices;

		/// <summary>
		/// Gets or sets the name of the device type.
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
		/// Gets or sets if any device under this device type has errors.
		/// </summary>
		public bool HasErrors
		{
			get
			{
				return this.hasErrors;
			}
			set
			{
				SetPropertyField(ref this.hasErrors, value, "HasErrors");
			}
		}

		/// <summary>
		/// Gets a collection of all the devices of the given device type.
		/// </summary>
		public ObservableCollection<DeviceViewModel> Devices
		{
			get
			{
				if (this.devices == null)
				{
					// The handler is attached once, here. Every device is added through this
					// property, so each one gets hooked.
					this.devices = new ObservableCollection<DeviceViewModel>();
					this.devices.CollectionChanged += this.DevicesCollectionChanged;
				}
				return this.devices;
			}
		}

		/// <summary>
		/// Raised when the type should be removed from the collection.
		/// </summary>
		public event EventHandler RemoveTypeRequested;

		/// <summary>
		/// Updates or creates the given command.
		/// </summary>
		/// <param name="newCommand">The command to be updated or created.</param>
		public DeviceCommandViewModel UpdateOrCreateCommand(ReadOnlyPluginCommand newCommand)
		{
			// Devices are matched by name within the type. SingleOrDefault throws if two devices
			// share a name, so names must stay unique. That holds while devices are only created
			// here when no match exists.
			var device = this.Devices.SingleOrDefault(x => x.Name == newCommand.DeviceName);
			if (device == null)
			{
				device = new DeviceViewModel { Name = newCommand.DeviceName };
				this.Devices.Add(device);
			}
			return device.UpdateOrCreateCommand(newCommand);
		}

		/// <summary>
		/// Handles the <see cref="INotifyCollectionChanged.CollectionChanged" /> event.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event args.</param>
		private void DevicesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// device type should be removed when it doesn't have any devices assigned
			if (this.Devices.Count < 1)
			{
				// Checked on every collection change, so removing the last device asks the owner
				// to drop this type. The unhooking and recompute below still run afterwards.
				this.RemoveTypeRequested.Raise(this, EventArgs.Empty);
			}

			if (e.OldItems != null)
			{
				var oldViewModels = e.OldItems.Cast<DeviceViewModel>();
				this.UnhookItems(oldViewModels);
			}

			if (e.NewItems != null)
			{
				var newViewModels = e.NewItems.Cast<DeviceViewModel>();
				this.HookItems(newViewModels);
			}

			this.RecomputeHasErrorsProperty();
		}

		/// <summary>
		/// Hooks listeners to common events.
		/// </summary>
		/// <param name="newItems">The new items.</param>
		private void HookItems(IEnumerable<DeviceViewModel> newItems)
		{
			if (newItems.NonEmpty())
			{
				foreach (var item in newItems)
				{
					// Lets a device that runs out of commands remove itself, and passes its error
					// flag up to the type.
					item.RemoveDeviceRequested += this.DeviceViewModelRemoveDeviceRequested;
					item.HasErrorsChanged += this.DeviceViewModel_HasErrorsChanged;
				}
			}
		}

		/// <summary>
		/// Removes the listeners for common events.
		/// </summary>
		/// <param name="oldItems">The old items.</param>
		private void UnhookItems(IEnumerable<DeviceViewModel> oldItems)
		{
			if (oldItems.NonEmpty())
			{
				foreach (var item in oldItems)
				{
					item.RemoveDeviceRequested -= this.DeviceViewModelRemoveDeviceRequested;
					item.HasErrorsChanged -= this.DeviceViewModel_HasErrorsChanged;
				}
			}
		}

		/// <summary>
		/// Handles the <see cref="DeviceViewModel.RemoveDeviceRequested" /> event.
		/// </summary>
		private void DeviceViewModelRemoveDeviceRequested(object sender, EventArgs e)
		{
			(sender as DeviceViewModel).IfDefined(d => this.Devices.Remove(d));
		}

		/// <summary>
		/// Handles the <see cref="DeviceViewModel.HasErrorsChanged" /> event.
		/// </summary>
		/// <param name="sender">The sender.</param>
		/// <param name="e">The <see cref="ValueChangeEventArgs{TValue}" /> instance containing the event data.</param>
		private void DeviceViewModel_HasErrorsChanged(object sender, ValueChangeEventArgs<bool> e)
		{
			this.RecomputeHasErrorsProperty();
		}

		/// <summary>
		/// Recompute the HasErrors property based on the devices HasErrors property.
		/// </summary>
		private void RecomputeHasErrorsProperty()
		{
			// The type is flagged when any of its devices is. With no devices it becomes false.
			this.HasErrors = this.Devices.Any(x => x.HasErrors == true);
		}
	}
}
