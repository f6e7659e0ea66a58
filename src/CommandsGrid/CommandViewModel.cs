/*
 * Presents one ReadOnlyPluginCommand to the grid, reading each displayed value from the wrapped
 * command on every get rather than caching it. It also formats the creation time for display,
 * decides from the command state whether removal is allowed, and exposes a lazily created
 * RelayCommand that raises RemoveRequested, which CommandViewModelList answers by removing the
 * item.
 */
using System;
using System.ComponentModel;
using TelteRo.Collections;
using TelteRo.Modularity.Commands;
using TelteRo.MVVM;
using System.Globalization;

namespace TelteRo.CommandsGrid
{
    public class CommandViewModel
        : WrappedViewModelBase<ReadOnlyPluginCommand>
    {
        #region Fields

        private RelayCommand requestRemoveCommand;

        #endregion

        #region Events

        public event EventHandler RemoveRequested;

        #endregion

        #region Constructors
        public CommandViewModel(ReadOnlyPluginCommand sourceModel)
            : base(sourceModel)
        {
        }

        #endregion

        #region Properties

        public string Id
        {
            get { return this.FromSourceModel(x => x.Id); }
        }

        public string DisplayName
        {
            get { return this.FromSourceModel(x => x.DisplayName); }
        }

        public string DeviceName
        {
            get { return this.FromSourceModel(x => x.DeviceName); }
        }

        public string DeviceTypeName
        {
            get { return this.FromSourceModel(x => x.DeviceTypeName); }
        }

        public int SequenceNumber
        {
            get { return this.FromSourceModel(x => x.SequenceNumber); }
        }

        public bool IsRemoved
        {
            get { return this.FromSourceModel(x => x.IsRemoved); }
        }

        public PluginCommandState State
        {
            get { return this.FromSourceModel(x => x.State); }
        }

        public string ErrorMessage
        {
            get { return this.FromSourceModel(x => x.ErrorMessage); }
        }

        public string CreatedUtc
        {
            get { return this.FromSourceModel(x => x.CreatedUtc); }
        }

        public string CreatedUIFriendly
        {
            get 
            { 
                // A string that parses is shown through DateTime.ToString in the current culture;
                // with DateTimeStyles.None a trailing Z or offset converts it to local time, while
                // one without keeps the clock value as written.
                var time = CreatedUtc;

                if (!time.IsEmptyOrWhitespace())
                {
                    DateTime date;
                    if (DateTime.TryParse(time, CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        return date.ToString();
                    }
                    else
                    {
                        // Text that does not parse is shown unchanged rather than hidden.
                        return time;
                    }
                }

                return null;
            }
        }

        public bool CanRemove
        {
            get
            {
                // Pending, Erased, Cancelled and Error allow removal; any other state disables the
                // remove command through CanRequestRemove.
                return State == PluginCommandState.Erased ||
                    State == PluginCommandState.Cancelled ||
                    State == PluginCommandState.Pending ||
                    State == PluginCommandState.Error;
            }
        }

        public RelayCommand RequestRemoveCommand
        {
            get
            {
                // The command is created on first read, stored in the field, and the same instance
                // is returned afterwards.
                return this.requestRemoveCommand
                    .IfDefined(c => c, () => this.requestRemoveCommand = this.CreateRequestRemoveCommand());
            }
        }

        #endregion

        #region Methods

        protected virtual RelayCommand CreateRequestRemoveCommand()
        {
            // The can-execute check defers to CanRemove, so it follows the command's current
            // state.
            return new RelayCommand(this.RequestRemove, this.CanRequestRemove);
        }

        protected virtual void RequestRemove()
        {
            this.OnRemoveRequested(EventArgs.Empty);
        }

        protected virtual bool CanRequestRemove()
        {
            return this.CanRemove;
        }

        protected virtual void OnRemoveRequested(EventArgs args)
        {
            // Listeners such as CommandViewModelList take the sender as the item to remove.
            this.RemoveRequested.Raise(this, args);
        }

        #endregion
    }
}
