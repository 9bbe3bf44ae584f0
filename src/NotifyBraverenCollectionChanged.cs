namespace Braveren.AppFramework
{
    /// <summary>
    /// Describes the action that caused a collection changed event.
    /// </summary>
    public enum NotifyBraverenCollectionChangedAction
    {
        /// <summary>
        /// Explicit values keep the numbers stable if members are reordered or new ones are
        /// inserted.
        /// </summary>
        Add = 0,
        Remove = 1,
        Replace = 2,
        Move = 3,
        Reset = 4,
    }

    /// <summary>
    /// Handler for collection changed events.
    /// </summary>
    public delegate void NotifyBraverenCollectionChangedEventHandler(object sender, NotifyBraverenCollectionChangedEventArgs e);
}
