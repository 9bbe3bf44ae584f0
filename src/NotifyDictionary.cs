using System;

namespace Braveren.AppFramework
{
	/// <summary>
	/// The types of actions that can affect an NotifyDictionary.
	/// </summary>
    public enum NotifyDictionaryChangedAction
	{
		/// <summary>
		/// An item is added to the list.
		/// </summary>
		Add,
		/// <summary>
		/// An item is removed from the list.
		/// </summary>
		Remove,
		/// <summary>
		/// An item is replaced in the list.
		/// </summary>
		Replace,
		/// <summary>
		/// The list is cleared of all of it's elements.
		/// </summary>
		Clear
	}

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
