/*
 * Hands out ulong indices for stored items and keeps the items in an RBTree keyed by index, so a
 * caller can later remove an item by the index that Add returned. Indices come from a cursor that
 * only moves forward, skipping keys still in use, and wraps to 0 at ulong.MaxValue. Enumeration
 * yields the stored items in the tree enumerator's order.
 */
using System.Collections;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
    public class IndexedInstanceTracker<T> : IEnumerable<T>
    {
        /// <summary>
        /// Probe cursor, normally one past the last index handed out; Clear resets it to 0.
        /// </summary>
        private ulong _maxIndex;
        private RBTree<ulong, T> _hashTable;

        public IndexedInstanceTracker()
        {
            _maxIndex = 0;
            _hashTable = new RBTree<ulong, T>();
        }

        /// <summary>
        /// Scans upward from the cursor for the first key not in the tree, and the post-increment
        /// leaves the cursor one past it. Example: after indices 0 to 2 are added the cursor is 3;
        /// after Remove(1), the next Add probes 3, finds it free, leaves the cursor at 4 and gets
        /// 3. A removed index is not offered again until the cursor wraps.
        /// </summary>
        private ulong getFreeIndex()
        {
            if (_maxIndex == ulong.MaxValue)
                _maxIndex = 0;
            while (_hashTable.ContainsKey(_maxIndex++))
                ;
            // If the probe leaves the cursor at ulong.MaxValue, that value is returned and Add
            // stores nothing.
            if (_maxIndex == ulong.MaxValue)
                return _maxIndex;
            return _maxIndex - 1;
        }

        public void Clear()
        {
            _maxIndex = 0;
            _hashTable.Clear();
        }

        public ulong Add(T item)
        {
            ulong index = getFreeIndex();
            if (index == ulong.MaxValue) return index;
            _hashTable.Add(index, item);
            return index;
        }

        public bool Remove(ulong index)
        {
            return _hashTable.Remove(index);
        }

        #region IEnumerable implementation
        public IEnumerator<T> GetEnumerator()
        {
            return new IndexedInstanceTrackerEnumerator<T>(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new IndexedInstanceTrackerEnumerator<T>(this);
        }
        #endregion

        /// <summary>
        /// Wraps the tree's pair enumerator and yields only the values, in RBTreeEnumerator's
        /// breadth-first order rather than ascending index.
        /// </summary>
        private class IndexedInstanceTrackerEnumerator<T1> : IEnumerator<T1>
        {
            private IndexedInstanceTracker<T1> _tracker;
            private IEnumerator<KeyValuePair<ulong, T1>> _trackerEnumerator;

            #region IEnumerator implementation

            public IndexedInstanceTrackerEnumerator(IndexedInstanceTracker<T1> tracker)
            {
                _tracker = tracker;
                _trackerEnumerator = _tracker._hashTable.GetEnumerator();
            }

            public T1 Current
            {
                get
                {
                    return _trackerEnumerator.Current.Value;
                }
            }

            public void Dispose()
            {
                _tracker = null;
                _trackerEnumerator = null;
            }

            object IEnumerator.Current
            {
                get
                {
                    return _trackerEnumerator.Current.Value;
                }
            }

            public bool MoveNext()
            {
                return _trackerEnumerator.MoveNext();
            }

            public void Reset()
            {
                _trackerEnumerator.Reset();
            }

            #endregion
        }
    }
}
