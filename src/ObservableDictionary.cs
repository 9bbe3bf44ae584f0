/*
 * A Dictionary that raises DictionaryChanged after Clear, Add, Remove and the indexer setter
 * change its contents, passing the action, the key, the old value and the new value. These members
 * hide the Dictionary ones with new rather than overriding them. As a result, calls made through a
 * Dictionary or IDictionary reference change the contents without any notification. Handlers are
 * held in a non-serialized field, so a deserialized instance starts with none.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
namespace Braveren.AppFramework
{
    [Serializable]
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, INotifyDictionaryChanged<TKey, TValue>
    {
        // Methods
        public ObservableDictionary() { }
        /// <summary>
        /// Deserialization constructor; it forwards to Dictionary's serialization constructor,
        /// which restores the entries.
        /// </summary>
        protected ObservableDictionary(SerializationInfo info, StreamingContext context) : base(info, context) { }

        // Events
        [field: NonSerialized]
        public NotifyDictionaryChangedEventHandler<TKey, TValue> m_DictionaryChanged;
        /// <summary>
        /// The accessors only combine into the public field, so other code can also invoke or
        /// replace m_DictionaryChanged directly.
        /// </summary>
        public event NotifyDictionaryChangedEventHandler<TKey, TValue> DictionaryChanged
        {
            add { m_DictionaryChanged += value; }
            remove { m_DictionaryChanged -= value; }
        }   

        // Methods
        public new void Clear()
        {
            base.Clear();
            // Reset carries a default key and default values, so handlers cannot learn which
            // entries were dropped.
            OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Reset, default(TKey), default(TValue), default(TValue)));
        }

        public new void Add(TKey key, TValue value)
        {
            // base.Add throws on a duplicate key before this line runs, so a failed Add raises no
            // event.
            base.Add(key, value);
            OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Add, key, default(TValue), value));
        }

        public new bool Remove(TKey key)
        {
            TValue oldValue;
            // The value has to be read before base.Remove drops it. For a missing key it stays
            // default and no event follows.
            base.TryGetValue(key, out oldValue);
            bool bRes = base.Remove(key);
            if (bRes)
            {
                // Only raised when a key was actually present; the removed value is the old value.
                OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Remove, key, oldValue, default(TValue)));
            }
            return bRes;
        }
        
        public new TValue this[TKey key]
        {
            get
            { 
                return base[key];
            }
            set
            {
                TValue oldValue;
                if (base.TryGetValue(key, out oldValue))
                {
                    base[key] = value;
                    // Replacing an existing key is reported with the Replace action, carrying the
                    // old value and the new one.
                    OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Replace, key, oldValue, value));
                }
                else
                {
                    // Detect addition of new value.

                    base.Add(key, value);
                    OnDictionaryChanged(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(NotifyDictionaryChangedAction.Add, key , default(TValue), value));
                }
            }
        }
        
        /// <summary>
        /// Passes this as the sender, whatever sender was given; the null check skips raising when
        /// no handler is attached.
        /// </summary>
        protected virtual void OnDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<TKey, TValue> e)
        {
            if (m_DictionaryChanged != null)
            {
                m_DictionaryChanged(this, e);
            }
        }
    }
}
