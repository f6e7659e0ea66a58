/*
 * Groups plugin commands into per-device-type view models, matched by device type name.
 * UpdateOrCreateCommand finds or adds the DeviceTypeViewModel for a command and hands the command
 * on to it, returning that type's result. Each type added to DeviceTypes is subscribed to its
 * RemoveTypeRequested event through the collection's change notification, and a type removed from
 * the collection loses that subscription.
 */
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using TelteRo.Linq;
using TelteRo.Modularity.Commands;
using TelteRo.MVVM;

namespace TelteRo.CommandList
{
    public class DeviceCommandListViewModel
        : ViewModelBase
    {
        private ObservableCollection<DeviceTypeViewModel> deviceTypes;
        
        public ObservableCollection<DeviceTypeViewModel> DeviceTypes
        {
            get
            {
                // The collection is built on first access so the CollectionChanged handler is
                // attached before any item can be added.
                if (this.deviceTypes == null)
                {
                    this.deviceTypes = new ObservableCollection<DeviceTypeViewModel>();
                    this.deviceTypes.CollectionChanged += this.DeviceTypesCollectionChanged;
                }
                return deviceTypes;
            }
        }

        public void Clear()
        {
            GuiSync.SyncCall(() => DeviceTypes.Clear());
        }

        public DeviceCommandViewModel UpdateOrCreateCommand(ReadOnlyPluginCommand cmd)
        {
            // SingleOrDefault throws if two entries share a name; this method adds a type only
            // when none matches, so duplicates can come only from direct adds to DeviceTypes.
            DeviceTypeViewModel deviceType = this.DeviceTypes.SingleOrDefault(x => x.Name == cmd.DeviceTypeName);
            if (deviceType == null)
            {
                deviceType = new DeviceTypeViewModel { Name = cmd.DeviceTypeName };
                // Adding raises CollectionChanged, which hooks the new type's removal request
                // before the command is passed on.
                DeviceTypes.Add(deviceType);
            }

            return deviceType.UpdateOrCreateCommand(cmd);
        }

        void DeviceTypesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                var items = e.OldItems.Cast<DeviceTypeViewModel>();
                this.UnhookItems(items);
            }
            if (e.NewItems != null)
            {
                var items = e.NewItems.Cast<DeviceTypeViewModel>();
                this.HookItems(items);
            }
        }

        private void HookItems(System.Collections.Generic.IEnumerable<DeviceTypeViewModel> newItems)
        {
            if (!newItems.IsEmpty())
            {
                foreach (var vm in newItems)
                {
                    vm.RemoveTypeRequested += DeviceTypeViewModelRemoveTypeRequested;
                }
            }
        }

        private void UnhookItems(System.Collections.Generic.IEnumerable<DeviceTypeViewModel> oldItems)
        {
            if (!oldItems.IsEmpty())
            {
                foreach (var vm in oldItems)
                {
                    vm.RemoveTypeRequested -= DeviceTypeViewModelRemoveTypeRequested;
                }
            }
        }

        private void DeviceTypeViewModelRemoveTypeRequested(object sender, System.EventArgs e)
        {
            // Removing the sender raises CollectionChanged, which unhooks its handler.
            sender.As<DeviceTypeViewModel>()
                .IfDefined(m => 
                    this.DeviceTypes.Remove(m)
                    );
        }

    }
}
