using System;
using System.Windows.Input;

using TelteRo.MVVM;
using TelteRo.Modularity.Commands;

namespace TelteRo.CommandList
{
	/// <summary>
	/// A view model used to render one device command, on the screen.
	/// </summary>
	public class DeviceCommandViewModel : ViewModelBase
	{
		private ICommand cancelCommand;
		private string deviceTypeName;
		private string id;
		private string name;
		private int sequenceNumber;
		private PluginCommandState state;

		/// <summary>
		/// Gets the <see cref="ICommand" /> that should be invoked when the user wants to cancel a device command.
		/// </summary>
		public ICommand CancelCommand
		{
			get
			{
				// Created on first access and cached, so every binding gets the same command
				// instance.
				return this.cancelCommand = this.cancelCommand ?? new RelayCommand(this.CancelCommandExecute);
			}
		}
		/// <summary>
		/// Gets or sets the name of the device type.
		/// </summary>
		public string DeviceTypeName
		{
			get
			{
				return this.deviceTypeName;
			}
			set
			{
				SetPropertyField(ref this.deviceTypeName, value, "DeviceTypeName");
			}
		}

		/// <summary>
		/// Gets or sets the command's identifier.
		/// </summary>
		public string Id
		{
			get
			{
				return this.id;
			}
			set
			{
				SetPropertyField(ref this.id, value, "Id");
			}
		}

		/// <summary>
		/// Gets or sets a human-readable string that represents command name.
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
		/// Gets or sets the sequence number of the command.
		/// </summary>
		public int SequenceNumber
		{
			get
			{
				return this.sequenceNumber;
			}
			set
			{
				SetPropertyField(ref this.sequenceNumber, value, "SequenceNumber");
			}
		}

		/// <summary>
		/// Gets or sets the device command state.
		/// </summary>
		public PluginCommandState State
		{
			get
			{
				return this.state;
			}
			set
			{
				SetPropertyField(ref this.state, value, this.OnCommandStateValueChanged, "State");
			}
		}

		/// <summary>
		/// Raised when the cancel command is invoked.
		/// </summary>
		public event EventHandler CancelCommandRequested;

		/// <summary>
		/// Raised when the command state changed.
		/// </summary>
		public event EventHandler<ValueChangeEventArgs<PluginCommandState>> CommandStateChanged;

		/// <summary>
		/// Raised when the remove command is invoked.
		/// </summary>
		public event EventHandler RemoveCommandRequested;

		/// <summary>
		/// Raises the <see cref="RemoveCommandRequested" /> event.
		/// </summary>
		public void RaiseRemoveCommandRequested()
		{
			RemoveCommandRequested.Raise(this, EventArgs.Empty);
		}

		/// <summary>
		/// Raises the <see cref="CancelCommandRequested" /> event.
		/// </summary>
		/// <param name="args">The arguments.</param>
		protected virtual void OnCancelCommandRequested(EventArgs args)
		{
			this.CancelCommandRequested.Raise(this, args);
		}

		/// <summary>
		/// This method is invoked when the user executes <see cref="CancelCommand" />.
		/// </summary>
		private void CancelCommandExecute()
		{
			// A failed command has nothing left to cancel, so the cancel button removes it from
			// the list instead of asking for cancellation.
			if (this.State == PluginCommandState.Failed)
			{
				RaiseRemoveCommandRequested();
			}
			else
			{
				OnCancelCommandRequested(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Handles the change of the <see cref="State" /> property.
		/// </summary>
		/// <param name="valueChangeEventArgs">The event arguments.</param>
		private void OnCommandStateValueChanged(ValueChangeEventArgs<PluginCommandState> valueChangeEventArgs)
		{
			// Raised before the removal request so the owning device sees the new state while it
			// still listens. Removing the command unhooks its handlers.
			this.CommandStateChanged.Raise(this, valueChangeEventArgs);
			// Done and Canceled leave the list at once. Failed stays so the error remains visible
			// until the user dismisses it.
			if (valueChangeEventArgs.NewValue == PluginCommandState.Done || valueChangeEventArgs.NewValue == PluginCommandState.Canceled)
			{
				RaiseRemoveCommandRequested();
			}
		}
	}
}
