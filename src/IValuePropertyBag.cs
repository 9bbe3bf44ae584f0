using System.Linq;
using System.Collections.ObjectModel;

namespace Braveren.AppFramework
{
    ///<summary>
    /// Represents the valuePropertyBag interface. ValuePropertyBag implements this interface.
    ///</summary>
    internal interface IValuePropertyBag
    {
        /// <summary>
        /// <para> Searches the valuePropertyList for the ValuePropertyBase object with the 'ID' = 'fromID'." </para>
        /// </summary>
        /// <param name="fromID">a string which contains the ID of a ValuePropertyBase object that should be found.</param>
        /// <returns>a ValuePropertyBase object if the id is found, or null, if it hasn't be found.</returns>
        ValuePropertyBase GetProperty( string fromID);

        /// <summary>
        /// Gets the "ValuePropertyList", it is an observable Collection list with all ValuePropertyBase objects.
        /// </summary>
        /// <value>a reference to the internal ValuePropertyList.</value>
        ObservableCollection<ValuePropertyBase> ValuePropertyList { get;  }

        /// <summary>
        /// Adds a ValuePropertyBase object to the ValuePropertyBag
        /// </summary>
        /// <param name="addObject">a ValuePropertyBase object that should be added to the ValuePropertyList.</param>
        void AddProperty( ValuePropertyBase addObject );

        /// <summary>
        /// Removes a ValuePropertyBase object from the ValuePropertyBag
        /// </summary>
        /// <param name="removeObject">a ValuePropertyBase object that should be removed from the ValuePropertyList.</param>
        void RemoveProperty( ValuePropertyBase removeObject );
        

        /// <summary>
        /// Clears the ValuePropertyList
        /// </summary>
        void Clear();
    }
}
