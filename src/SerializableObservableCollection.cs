/*
 * An ObservableCollection that serializes itself through ISerializable, storing the element count
 * under "Count" and each element under "Item" followed by its position.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Security.Permissions;


namespace Braveren.AppFramework
{
    [Serializable]
    public class SerializableObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>, System.Runtime.Serialization.ISerializable
    {
        public SerializableObservableCollection() : base() { }
        /// <summary>
        /// Rebuilds the items in their stored order by reading Count and then Item0 to
        /// Item(Count-1); these names must match the ones GetObjectData writes.
        /// </summary>
        protected SerializableObservableCollection(SerializationInfo info, StreamingContext context)
        {
            int itemsCount = info.GetInt32("Count");
            for (int i = 0; i < itemsCount; i++)
            {
                this.Add((T)info.GetValue("Item" + i.ToString(), typeof(T)));
            }
        }

        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Count", this.Count);
            for (int i = 0; i < this.Count; i++)
            {
                info.AddValue("Item" + i.ToString(), this.Items[i]);
            }
        }
    }
}
