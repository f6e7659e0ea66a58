/*
 * Holds the grid's command view models in a NotifyList backed by a ThreadSafeList, exposing that
 * inner list's Read, ReadOnly and Write helpers to callers. Each override that puts an item in
 * subscribes to its RemoveRequested event and each one that takes an item out unsubscribes, so a
 * remove request from a listed item deletes it from this list. Change notifications reach the base
 * through GuiSync.SyncCall.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.Specialized;
using TelteRo.Collections;
using TelteRo.Modularity.Commands;
using TelteRo.MVVM;

namespace TelteRo.CommandsGrid
{
    public sealed class CommandViewModelList
        : NotifyList<CommandViewModel>
    {
        #region Constructor

        public CommandViewModelList()
            : base(new ThreadSafeList<CommandViewModel>())
        {
        }

        #endregion

        #region Properties

        private ThreadSafeList<CommandViewModel> InnerList
        {
            // The cast holds because the only constructor supplies a ThreadSafeList as the inner
            // list.
            get { return (ThreadSafeList<CommandViewModel>)this.GetInnerList(); }
        }

        #endregion

        #region Methods

        public void ReadOnly(Action readAction)
        {
            this.InnerList.ReadOnly(readAction);
        }

        public TResult ReadOnly<TResult>(Func<TResult> readFunc)
        {
            return this.InnerList.ReadOnly(readFunc);
        }

        public void Read(Action readAction)
        {
            this.InnerList.Read(readAction);
        }

        public TResult Read<TResult>(Func<TResult> readFunc)
        {
            return this.InnerList.Read(readFunc);
        }

        public void Write(Action writeAction)
        {
            this.InnerList.Write(writeAction);
        }

        public TResult Write<TResult>(Func<TResult> writeFunc)
        {
            return this.InnerList.Write(writeFunc);
        }

        public void Sort()
        {
            ThreadSafeList<CommandViewModel> lst = this.InnerList;
            // The write helper is held for the whole sort, and notifications are silenced while
            // items move.
            lst.Write(
                () =>
                {
                    this.SilentAction(
                        () =>
                        {
                            lst.Quicksort(CommandViewModelComparer.Default);
                        });
                });
        }

        protected override void ClearInternal()
        {
            this.Write(() =>
                {
                    this.SilentAction(() =>
                    {
                        // Removing from the last index down keeps each remaining index valid as
                        // the list shrinks.
                        for (int i = this.Count - 1; i >= 0; --i)
                        {
                            this.RemoveAt(i);
                        }
                    });
                });
        }

        protected override void AddInternal(CommandViewModel item)
        {
            base.AddInternal(item);
            this.HookItem(item);
        }

        protected override void InsertInternal(int index, CommandViewModel item)
        {
            base.InsertInternal(index, item);
            this.HookItem(item);
        }

        protected override void RemoveAtInternal(int index, CommandViewModel item)
        {
            base.RemoveAtInternal(index, item);
            this.UnhookItem(item);
        }

        protected override bool RemoveInternal(CommandViewModel item)
        {
            bool removed = base.RemoveInternal(item);

            // The handler is detached even when the base removal reports false; detaching a
            // handler that was never attached changes nothing.
            this.UnhookItem(item);

            return removed;
        }

        protected override void SetItemInternal(int index, CommandViewModel value)
        {
            CommandViewModel oldItem = this[index];

            base.SetItemInternal(index, value);

            // Hooking the new item before unhooking the old keeps exactly one subscription when an
            // item is assigned to its own slot: the count goes 1, 2, then back to 1.
            this.HookItem(value);
            this.UnhookItem(oldItem);
        }

        protected override void OnCollectionChangedForce(NotifyCollectionChangedEventArgs args)
        {
            GuiSync.SyncCall(() => base.OnCollectionChangedForce(args));
        }

        private void HookItem(CommandViewModel item)
        {
            item.RemoveRequested += Item_RemoveRequested;
        }

        private void UnhookItem(CommandViewModel item)
        {
            item.RemoveRequested -= Item_RemoveRequested;
        }

        private void Item_RemoveRequested(object sender, EventArgs e)
        {
            CommandViewModel command = sender as CommandViewModel;
            if (!ReferenceEquals(command, null))
            {
                // A sender still in the list is removed from it; a sender no longer listed only
                // has its handler detached.
                this.Contains(command)
                    .Match(t => this.Remove(command),
                            f => this.UnhookItem(command));
            }
        }
        #endregion
    }
}
