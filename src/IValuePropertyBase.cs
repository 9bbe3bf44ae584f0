using System;
using System.Linq;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Represents the interface class from which all ValuePropertyBase and derived classes will implement.
    /// </summary>
    internal interface IValuePropertyBase
    {
        /// <value>
        /// The ValuePropertyBase.<strong>Name</strong> property represents the name of the property.
        /// </value>
        string Name { get; set; }


        /// <value>
        /// The ValuePropertyBase.<strong>Hint</strong> property represents the hint string of the property.
        /// </value>
        string Hint { get; }

        /// <value>
        /// The ValuePropertyBase.<strong>ID</strong> property represents the identification string of the property.
        /// </value>
        string ID { get;}

        /// <value>
        /// The ValuePropertyBase.<strong>CustomizedControlType</strong> property represents to Customized ControlType show in PropertyGrid.
        /// </value>
        string CustomizedControlType { get; set; }

        /// <value>
        /// The ValuePropertyBase.<strong>Visible</strong> property represents whether the property is visible in the Builder visual editor or not.
        /// </value>
        bool Visible { get; set; }

        /// <value>
        /// The ValuePropertyBase.<strong>Enabled</strong> property represents whether the property is enabled in the Builder visual editor or not.
        /// </value>
        bool Enabled { get; set; }

        /// <value>
        /// The ValuePropertyBase.<strong>Selected</strong> property represents whether the property is selected in the PropertyGrid Control.
        /// </value>
        bool Selected { get; set; }

        /// <value>
        /// The ValuePropertyBase.<strong>IsActive</strong> property represents whether the property is active or not.
        /// </value>
        bool IsActive { get; set; }

        /// <value>
        /// The ValuePropertyBase.<strong>Parent</strong> property represents the parent ValuePropertyBase of this property. If it has no parent, then the value is null.
        /// </value>
        ValuePropertyBase Parent { get; set; }

        /// <value>
        /// The ValuePropertyBase.<strong>Changing</strong> property represents if the property is changing.
        /// </value>
        bool Changing { get; set; }

        /// <value>
        /// The ValuePropertyBase.<strong>ChangeEvent</strong> property represents the ValueChanged event and it will be raise when any value changed.
        /// </value>
        event ValuePropertyBase.ChangeEventHandler ChangeEvent;

        /// <summary>
        /// Initializes the properties of this object.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="hint">The hint (tool tip) of this object.</param>
        /// <param name="visible">if true, the newly created object will be visible.</param>
        /// <param name="enabled">if true, the newly created object will be visible.</param>
        /// <param name="selected">if true, the newly created object will be selected in the PropertyGrid.</param>
        /// <param name="customizedControlType">The string of CustomizedControlType, If this property is not null, control will be changed to the specified control type.</param>
        /// <param name="change">Event callback if a value changes.</param>
        void Init(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change);

        /// <summary>
        /// Check whether the client supports particular user control editor.
        /// </summary>
        /// <returns>True if the client supports particular user control editor, otherwise false.</returns>
        bool IsCustomizedControlAvaiable();

        /// <summary>
        /// Assignment of one valuePropertyObject to another valuePropertyObject. Internally a deepcopy of the object will be done.
        /// </summary>
        /// <param name="fromValueProperty">a ValuePropertyBase object from which the values should be overtaken.</param>
        void Assign(ValuePropertyBase fromValueProperty);

        /// <summary>
        /// Reset the value to default.
        /// </summary>
        void ResetValueToDefault();

        /// <summary>
        /// Convert values from type of ValuePropertyBoolean to string.
        /// </summary>
        /// <returns>Converted string from ValuePropertyBoolean type.</returns>
        string ValueToText();

        /// <summary>
        /// Convert values from string to type of ValuePropertyBoolean.
        /// </summary>
        /// <param name="text">An input string.</param>
        void TextToValue(string text);


        /// <summary>
        /// <para>
        /// Gets or sets the lockID. The default lockID is -1. At least 1,2,3 can be treated as Default,Warn,Restrict become in Property framework analogous,
        /// but an easy going combination of several independent locking possibilities is covered by the definition. 
        /// </para>
        /// </summary>
        int LockID { get; set; }
        
        /// <summary>
        /// Gets the "PropertyLocking" which provides the logical lock/unlock possibilities.
        /// </summary>
        /// <value>a reference to the IPropertyLocking interface.</value>
        IPropertyLocking PropertyLocking { get; }
    }
}
