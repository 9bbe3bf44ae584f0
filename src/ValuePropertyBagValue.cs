/*
 * Wraps one observable list of properties, created with the object and exposed without a setter,
 * so callers add and remove items on that single instance.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace Braveren.AppFramework
{
    [System.Serializable]
    public class ValuePropertyBagValue
    {
        public ObservableCollection<ValuePropertyBase> ValuePropertyList
        {
            get
            {
                return _ValuePropertyList;
            }
        }
        private ObservableCollection<ValuePropertyBase> _ValuePropertyList = new ObservableCollection<ValuePropertyBase>();
    }
}
