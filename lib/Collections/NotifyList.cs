/*
 * Wraps a list and reports each change through CollectionChanged: each public change method first
 * calls a virtual ...Internal step, then builds matching event arguments holding the item and its
 * index. A silent-depth counter, shared by OnCollectionChanged and SilentAction, holds events back
 * while any silent action runs and sends one Reset when the last one ends. Reads go straight to
 * the inner list and raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace TelteRo.Collections
{
    /// <summary>
    /// A list over an inner list that raises CollectionChanged. Every change goes through the
    /// protected virtual ...Internal methods, so a subclass sees each item that enters or leaves.
    /// </summary>
    public class NotifyList<T> : IList<T>, INotifyCollectionChanged
    {
        private readonly IList<T> innerList;
        /// <summary>
        /// Number of silent actions now running; while it is above zero, OnCollectionChanged drops
        /// every event, and nested silent actions raise it past one.
        /// </summary>
        private int silentDepth;

        public NotifyList()
            : this(new List<T>())
        {
        }

        public NotifyList(IList<T> innerList)
        {
            // Checked once here, so every later member can use the inner list without a null test.
            Check.ThrowIfArgIsNull(innerList, nameof(innerList));
            this.innerList = innerList;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => this.innerList.Count;

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => this.innerList[index];
            set
            {
                // Read before the replace so the event can carry both the new item and the one it
                // replaced.
                var oldItem = this.innerList[index];
                this.SetItemInternal(index, value);
                this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldItem, index));
            }
        }

        public void Add(T item)
        {
            this.AddInternal(item);
            // The index is Count - 1 taken after the add, so AddInternal is expected to append at
            // the end: adding to a list of 3 items reports index 3.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, this.Count - 1));
        }

        public void Insert(int index, T item)
        {
            this.InsertInternal(index, item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        public void RemoveAt(int index)
        {
            var item = this.innerList[index];
            this.RemoveAtInternal(index, item);
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
        }

        public bool Remove(T item)
        {
            // The index is taken before removing, so the event names where the item was; an item
            // not found returns false without calling RemoveInternal, and a RemoveInternal that
            // returns false raises nothing.
            var index = this.innerList.IndexOf(item);
            if (index < 0 || this.RemoveInternal(item) == false)
            {
                return false;
            }

            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        public void Clear()
        {
            this.ClearInternal();
            // Reset carries no items, so listeners are not told which items left.
            this.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item) => this.innerList.Contains(item);

        public int IndexOf(T item) => this.innerList.IndexOf(item);

        public void CopyTo(T[] array, int arrayIndex) => this.innerList.CopyTo(array, arrayIndex);

        public IEnumerator<T> GetEnumerator() => this.innerList.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Runs the action with notifications held back, then raises one Reset when the outermost
        /// silent action ends.
        /// </summary>
        public void SilentAction(Action action)
        {
            this.silentDepth++;
            try
            {
                action();
            }
            finally
            {
                this.silentDepth--;
            }

            // Checked after the finally, so only the outermost call raises: with two nested calls
            // the inner one leaves depth 1 and stays quiet, and the outer one brings it to 0 and
            // sends the single Reset. If the action throws, the depth is still restored but no
            // Reset is raised.
            if (this.silentDepth == 0)
            {
                this.OnCollectionChangedForce(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        /// <summary>
        /// Lets subclasses reach the inner list directly; changes made through it raise no event.
        /// </summary>
        protected IList<T> GetInnerList() => this.innerList;

        /// <summary>
        /// An override sees each item as it enters and has to make the change on the inner list
        /// itself, because the public method reports the change right after this returns.
        /// </summary>
        protected virtual void AddInternal(T item) => this.innerList.Add(item);

        protected virtual void InsertInternal(int index, T item) => this.innerList.Insert(index, item);

        /// <summary>
        /// Receives the item RemoveAt has already read, so an override need not look it up again.
        /// </summary>
        protected virtual void RemoveAtInternal(int index, T item) => this.innerList.RemoveAt(index);

        protected virtual bool RemoveInternal(T item) => this.innerList.Remove(item);

        protected virtual void ClearInternal() => this.innerList.Clear();

        protected virtual void SetItemInternal(int index, T value) => this.innerList[index] = value;

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs args)
        {
            if (this.silentDepth == 0)
            {
                this.OnCollectionChangedForce(args);
            }
        }

        /// <summary>
        /// Raises the event whether or not a silent action runs.
        /// </summary>
        protected virtual void OnCollectionChangedForce(NotifyCollectionChangedEventArgs args)
        {
            this.CollectionChanged?.Invoke(this, args);
        }
    }
}
