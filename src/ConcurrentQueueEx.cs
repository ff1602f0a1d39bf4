/*
 * A thread-safe list used as a queue that also allows inserting at the head and replacing matching
 * items. Every operation holds the write lock of one ReaderWriterLockSlim around a List<T>, so
 * calls are serialized. Index 0 is the head, and TryDequeue takes from there.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zalbevan
{
    public class ConcurrentQueueEx<T>
    {
        public ConcurrentQueueEx()
        {
            // With NoRecursion, a match predicate that calls back into this queue on the same
            // thread throws LockRecursionException.
            this._lock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
            this._list = new List<T>();
        }

        public void Clear()
        {
            try
            {
                this._lock.EnterWriteLock();
                this._list.Clear();
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public void Enqueue(T item)
        {
            try
            {
                this._lock.EnterWriteLock();
                this._list.Add(item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public void AddToHead(T item)
        {
            try
            {
                this._lock.EnterWriteLock();
                this._list.Insert(0, item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public Boolean TryDequeue(out T item)
        {
            try
            {
                this._lock.EnterWriteLock();

                if (this._list.Count == 0)
                {
                    item = default;
                    return false;
                }

                item = this._list[0];
                // RemoveAt(0) shifts every remaining element, so each dequeue costs time
                // proportional to the queue length.
                this._list.RemoveAt(0);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }

            return true;
        }

        public Boolean TryDequeue(out T item, out Int32 itemsLeft)
        {
            try
            {
                this._lock.EnterWriteLock();

                if (this._list.Count == 0)
                {
                    item = default;
                    itemsLeft = 0;
                    return false;
                }

                item = this._list[0];
                this._list.RemoveAt(0);

                // The count is taken after removal: dequeuing from three items returns the first
                // and reports 2.
                itemsLeft = this._list.Count;
            }
            finally
            {
                this._lock.ExitWriteLock();
            }

            return true;
        }

        public void RemoveAndEnqueue(T item, Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();
                // All matches are removed before the add, so the new item itself is never removed.
                // With [a, b, a] and a match on a, enqueuing a gives [b, a].
                this._list.RemoveAll(match);
                this._list.Add(item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        public void RemoveAndAddToHead(T item, Predicate<T> match)
        {
            try
            {
                this._lock.EnterWriteLock();
                // The removal is the same, but the item goes to the head and is dequeued next.
                this._list.RemoveAll(match);
                this._list.Insert(0, item);
            }
            finally
            {
                this._lock.ExitWriteLock();
            }
        }

        private readonly List<T> _list;
        private readonly ReaderWriterLockSlim _lock;
    }
}
