/*
 * Keeps a flat, sorted list of command view models in step with the commands held by a
 * PluginManager. The list is built lazily on the first read of Items, rebuilt when the source
 * model is replaced, emptied when the manager reports its commands cleared, and merged command by
 * command when it reports changes. Rebuilds and merges run inside SilentAction on the list, and a
 * merge ends with a sort by CommandViewModelComparer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelteRo.Modularity;
using TelteRo.Collections;
using TelteRo.Linq;
using TelteRo.Modularity.Commands;
using TelteRo.Modules.PrintingModule;
using TelteRo.MVVM;

namespace TelteRo.CommandsGrid
{
    public class CommandListViewModel
        : WrappedViewModelBase<PluginManager>
    {
        #region Fields

        private CommandViewModelList items;
        /// <summary>
        /// Guards the one-time creation of the list in the Items getter.
        /// </summary>
        private readonly object syncRoot = new object();

        #endregion

        #region Constructor

        public CommandListViewModel()
        {
        }

        public CommandListViewModel(PluginManager sourceModel)
            : base(sourceModel)
        {
        }

        #endregion

        #region Properties

        public CommandViewModelList Items
        {
            get
            {
                CommandViewModelList itms = this.items;

                // If the field is set, then we can immediately return the value
                if (!ReferenceEquals(itms, null))
                {
                    return itms;
                }

                lock (syncRoot)
                {
                    itms = this.items;

                    // Check again if the field has been set by another thread
                    // while waiting on lock
                    if (!ReferenceEquals(itms, null))
                    {
                        return itms;
                    }

                    // null means that the field was not yet set
                    // Force an item fetch
                    this.items = itms = new CommandViewModelList();
                    // The field is set before this call because RefetchItems reads Items again;
                    // that nested read returns the new list at the first check instead of building
                    // a second one.
                    RefetchItems();
                }

                return itms;
            }
            private set { SetPropertyField(ref this.items, value); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Replaces the whole list: commands from the source model, minus nulls, are each wrapped
        /// in a new CommandViewModel, so earlier view models are discarded rather than reused.
        /// </summary>
        public void RefetchItems()
        {
            CommandViewModelList lst = this.Items;

            // Silence collection changed notifications in order to prevent recurrent collection changed handlers
            lst.SilentAction(() =>
                {
                    var srcCmds = this.FromSourceModel(x => x.GetCommands());
                    IEnumerable<CommandViewModel> newItems = srcCmds
                        .ExceptNulls()
                        .Select(c => new CommandViewModel(c));
                    lst.Clear();
                    lst.AddRange(newItems);
                });
        }

        protected override void Init()
        {
            base.Init();

            // A replaced PluginManager brings a different command set, so the list is rebuilt
            // rather than merged.
            this.SourceModelChanged += CommandListViewModel_SourceModelChanged;
        }

        protected override void HookSourceModel(PluginManager model)
        {
            base.HookSourceModel(model);

            // These subscriptions are paired with the removals in UnhookSourceModel, so a replaced
            // manager stops driving this list.
            model.CommandsCleared += SourceModel_CommandsCleared;
            model.CommandsChanged += SourceModel_CommandsChanged;
        }

        protected override void UnhookSourceModel(PluginManager model)
        {
            base.UnhookSourceModel(model);

            model.CommandsCleared -= SourceModel_CommandsCleared;
            model.CommandsChanged -= SourceModel_CommandsChanged;
        }

        private void SourceModel_CommandsCleared(object sender, EventArgs e)
        {
            this.Items.Clear();
        }

        private void SourceModel_CommandsChanged(object sender, ReadOnlyPluginCommandEventArgs args)
        {
            args
                .IfDefined(x => x.Commands)
                .IfDefined(c => MergeCommands(c));
        }

        private void CommandListViewModel_SourceModelChanged(object sender, ValueChangeEventArgs<PluginManager> e)
        {
            RefetchItems();
        }

        /// <summary>
        /// Applies each changed command in order: commands to drop are removed, commands already
        /// shown have their view models refreshed, and unknown ones are added; an array holding
        /// only nulls changes nothing.
        /// </summary>
        private void MergeCommands(ReadOnlyPluginCommand[] commands)
        {
            // Filter nulls
            ReadOnlyPluginCommand[] validCommands = commands.ExceptNulls().ToArray();
            if (validCommands.Count() < 1)
            {
                return;
            }

            CommandViewModelList lst = this.Items;

            lst.SilentAction(() =>
                {
                    // Refreshing raises PropertyChanged with an empty name, which WPF bindings
                    // treat as every property of that view model having changed, so the row
                    // re-reads the updated command.
                    foreach (ReadOnlyPluginCommand srcCommand in validCommands)
                    {
                        // Example: a removed command in Erased state stays listed and is
                        // refreshed, while a command in Error or Cancelled state is removed
                        // whether or not IsRemoved is set; matching uses Equals on the wrapped
                        // command.
                        PluginCommandState srcCmdState = srcCommand.State;

                        // Find items to remove
                        bool removeItem = (srcCommand.IsRemoved && srcCmdState != PluginCommandState.Erased) ||
                            srcCmdState == PluginCommandState.Error ||
                            srcCmdState == PluginCommandState.Cancelled;

                        // Remove items
                        if (removeItem)
                        {
                            // AN OBSERVABLE COLLECTION CAN HAVE NULLS IF A WPF BINDING OCCURS DURING THE PROJECT !!!
                            lst.SafeRemove(x => x != null && Equals(x.SourceModel, srcCommand));
                        }
                        else
                        {
                            // Find updateable items
                            // ... which have the same source model as the arg command
                            // AN OBSERVABLE COLLECTION CAN HAVE NULLS IF A WPF BINDING OCCURS DURING THE PROJECT !!!
                            var existingItems = lst
                                .Where(x => x != null && Equals(x.SourceModel, srcCommand))
                                .ToArray();

                            // Update items
                            if (existingItems.Length > 0)
                            {
                                // Mark items as data-bound property changed
                                existingItems
                                    .Each(x => x.OnPropertyChanged(String.Empty))
                                    .Go();
                            }
                            // New item
                            else
                            {
                                // No view model wraps this command yet, so one is appended; its
                                // place is settled by the sort below.
                                lst.Add(new CommandViewModel(srcCommand));
                            }
                        }
                    }

                    // The sort runs once after all commands are applied, putting Erased commands
                    // first, then ordering by created time, sequence number and Id.
                    lst.Sort();
                });

        }

        #endregion
    }
}
