using System.Collections.Generic;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Map from a key to several values, one of which is the key's default. A key's first value
    /// is its default until SetDefValue picks another.
    /// </summary>
    public class MultiMapWithDefault<TKey, TValue>
    {
        private class Entry
        {
            public List<TValue> Values = new List<TValue>();
            public TValue DefValue;
        }

        private Dictionary<TKey, Entry> _map = new Dictionary<TKey, Entry>();

        /// <summary>
        /// Adds value under key; the same value added twice is held twice.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            Entry entry;
            if (!_map.TryGetValue(key, out entry))
            {
                entry = new Entry();
                entry.DefValue = value;
                _map.Add(key, entry);
            }
            entry.Values.Add(value);
        }

        /// <summary>
        /// Removes one copy of value from key. Removing the default passes it on to the first
        /// remaining value; a key left without values is removed.
        /// </summary>
        public bool Remove(TKey key, TValue value)
        {
            Entry entry;
            if (!_map.TryGetValue(key, out entry) || !entry.Values.Remove(value))
            {
                return false;
            }

            if (entry.Values.Count == 0)
            {
                _map.Remove(key);
            }
            else if (!entry.Values.Contains(entry.DefValue))
            {
                entry.DefValue = entry.Values[0];
            }
            return true;
        }

        public bool TryGetDefValue(TKey key, out TValue value)
        {
            Entry entry;
            if (!_map.TryGetValue(key, out entry))
            {
                value = default(TValue);
                return false;
            }
            value = entry.DefValue;
            return true;
        }

        /// <summary>
        /// All values of key in the order they were added, as a new list.
        /// </summary>
        public bool TryGetValues(TKey key, out IList<TValue> values)
        {
            Entry entry;
            if (!_map.TryGetValue(key, out entry))
            {
                values = null;
                return false;
            }
            values = new List<TValue>(entry.Values);
            return true;
        }

        /// <summary>
        /// Makes value the default of key; fails when value is not held under key.
        /// </summary>
        public bool SetDefValue(TKey key, TValue value)
        {
            Entry entry;
            if (!_map.TryGetValue(key, out entry) || !entry.Values.Contains(value))
            {
                return false;
            }
            entry.DefValue = value;
            return true;
        }

        /// <summary>
        /// The keys that hold at least one value, as a new collection.
        /// </summary>
        public ICollection<TKey> Keys
        {
            get { return new List<TKey>(_map.Keys); }
        }
    }
}
