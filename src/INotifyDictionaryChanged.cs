namespace Braveren.AppFramework
{
    /// <summary>
    /// A dictionary that tells its listeners about added, removed and replaced entries.
    /// </summary>
    public interface INotifyDictionaryChanged<TKey, TValue>
    {
        /// <summary>
        /// Raised after the dictionary has changed.
        /// </summary>
        event NotifyDictionaryChangedEventHandler<TKey, TValue> DictionaryChanged;
    }
}
