using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// Element changed event args.
	/// </summary>
	public class NotifyDictionaryChangedEventArgs<TKey, TValue> : System.EventArgs
	{
        /// <summary>
        /// The type of action that changed the collection.
		/// </summary>
		public NotifyDictionaryChangedAction Action { get; set; }
		/// <summary>
		/// The key used in the dictionary to add/replace/remove.
		/// </summary>
		public TKey Key { get; set; }
		/// <summary>
		/// The previous value, if any, for the key in question.
		/// </summary>
		public TValue OldValue { get; set; }
		/// <summary>
		/// The new value, if any, for the dictionary key in question.
		/// </summary>
		public TValue NewValue { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, TKey key, TValue oldValue, TValue newValue)
        {
            // For Add the old value is typically default and for Remove the new value is; this
            // class does not check either.
            this.Action = action;
            this.Key = key;
            this.OldValue = oldValue;
            this.NewValue = newValue;
        }
	}
}
