namespace Braveren.AppFramework
{
    /// <summary>
    /// Describes the action that caused a dictionary changed event.
    /// </summary>
    public enum NotifyDictionaryChangedAction
    {
        /// <summary>
        /// Unlike the collection action, there is no Move here, so Reset takes value 3 rather than
        /// 4.
        /// </summary>
        Add = 0,
        Remove = 1,
        Replace = 2,
        Reset = 3,
    }

    /// <summary>
    /// Handler for dictionary changed events.
    /// </summary>
    public delegate void NotifyDictionaryChangedEventHandler<TKey, TValue>(object sender, NotifyDictionaryChangedEventArgs<TKey, TValue> e);
}
