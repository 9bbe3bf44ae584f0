using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Collection changed event args.
    /// </summary>
    public class NotifyBraverenCollectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The type of action that changed the collection.
        /// </summary>
        public NotifyBraverenCollectionChangedAction Action { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public NotifyBraverenCollectionChangedEventArgs(NotifyBraverenCollectionChangedAction action)
        {
            this.Action = action;
        }
    }
}
