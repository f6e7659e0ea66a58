/*
 * Guards a plain List with one ReaderWriterLockSlim: each IList member wraps its single list call
 * in the matching lock helper, and callers can pass their own delegates to ReadOnly, Read or Write
 * to make several steps one locked unit. The Action overloads reuse the Func ones by returning a
 * dummy 0.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace TelteRo.Collections
{
    /// <summary>
    /// A list behind a recursive reader-writer lock. ReadOnly takes a read lock, Read an
    /// upgradeable read lock (which may turn into a write), Write a write lock. Enumeration walks a
    /// copy taken under the read lock.
    /// </summary>
    public class ThreadSafeList<T> : IList<T>
    {
        private readonly List<T> items = new List<T>();
        /// <summary>
        /// Recursion is allowed, so a delegate may call Count or Add on this same list while
        /// holding a lock; entering the write lock while holding only the plain read lock still
        /// throws LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Count and the indexer each take their own lock, so a count read and a later index may
        /// see different lists; a check and use made inside one Read or Write delegate see a single
        /// state.
        /// </summary>
        public int Count => this.ReadOnly(() => this.items.Count);

        public bool IsReadOnly => false;

        public T this[int index]
        {
            get => this.ReadOnly(() => this.items[index]);
            set => this.Write(() => this.items[index] = value);
        }

        public void ReadOnly(Action readAction) => this.ReadOnly(() => { readAction(); return 0; });

        public TResult ReadOnly<TResult>(Func<TResult> readFunc)
        {
            this.rwLock.EnterReadLock();
            try
            {
                return readFunc();
            }
            finally
            {
                this.rwLock.ExitReadLock();
            }
        }

        public void Read(Action readAction) => this.Read(() => { readAction(); return 0; });

        /// <summary>
        /// Only one thread at a time may hold the upgradeable lock, though plain readers run beside
        /// it; a Write call inside the delegate upgrades to the write lock.
        /// </summary>
        public TResult Read<TResult>(Func<TResult> readFunc)
        {
            this.rwLock.EnterUpgradeableReadLock();
            try
            {
                return readFunc();
            }
            finally
            {
                this.rwLock.ExitUpgradeableReadLock();
            }
        }

        public void Write(Action writeAction) => this.Write(() => { writeAction(); return 0; });

        public TResult Write<TResult>(Func<TResult> writeFunc)
        {
            this.rwLock.EnterWriteLock();
            try
            {
                return writeFunc();
            }
            finally
            {
                this.rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Sorts the list in place under the write lock.
        /// </summary>
        public void Quicksort(IComparer<T> comparer) => this.Write(() => this.items.Sort(comparer));

        public void Add(T item) => this.Write(() => this.items.Add(item));

        public void Insert(int index, T item) => this.Write(() => this.items.Insert(index, item));

        public void RemoveAt(int index) => this.Write(() => this.items.RemoveAt(index));

        public bool Remove(T item) => this.Write(() => this.items.Remove(item));

        public void Clear() => this.Write(() => this.items.Clear());

        public bool Contains(T item) => this.ReadOnly(() => this.items.Contains(item));

        public int IndexOf(T item) => this.ReadOnly(() => this.items.IndexOf(item));

        public void CopyTo(T[] array, int arrayIndex) => this.ReadOnly(() => this.items.CopyTo(array, arrayIndex));

        /// <summary>
        /// The copy is made under the read lock and walked after the lock is released, so changes
        /// made during a foreach are not seen and do not break the loop.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)this.ReadOnly(() => this.items.ToArray())).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
    }
}
