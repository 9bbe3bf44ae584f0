using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// ValuePropertyLabel is the class of a property which is display as a lable in property page.
    /// What this class do is just display a label in property page with some information in one line.
    /// </summary>
    [Serializable]
    public class ValuePropertyLabel : ValueProperty<string>
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ValuePropertyLabel()
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of this property.</param>
        /// <param name="value"> Initial value of the option. </param>
        public ValuePropertyLabel(string name, string value)
        {
            // The initial value is set through the Value setter, so whatever that setter does also
            // happens here.
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="id">ID of the property</param>
        /// <param name="name">Name of the property</param>
        /// <param name="value">value of the property</param>
        public ValuePropertyLabel(String id, String name, string value)
        {
            Name = name;
            Value = value;
            ID = id;
        }

        /// <summary>
        /// To see whether two values are the same or not.
        /// </summary>
        /// <param name="value1">inout value 1</param>
        /// <param name="value2">inout value 2</param>
        /// <returns>if same, return true, or return false</returns>
        protected override bool Equal(string value1, string value2)
        {
            // This is ordinal string equality; two null values are equal, and null is not equal to
            // an empty string.
            return ( value1 == value2 );
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of this property.</param>
        /// <param name="hint">The tool tip of this property.</param>
        /// <param name="value">The value of the property.</param>
        /// <param name="visible">The label is visible of not.</param>
        /// <param name="enabled">The control is draggable or not.</param>
        /// <param name="selected">to see whether it is selected.</param>
        /// <param name="customizedControlType">is for customized property control.</param>
        public ValuePropertyLabel( string name, string hint, string value, bool visible, bool enabled, bool selected, string customizedControlType )
        {
            // The label constructors pass no change handler, so these labels start with no
            // listener.
            Init( name, hint, value, visible, enabled, selected, customizedControlType, null );
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">id.</param>
        /// <param name="name">Name of this property.</param>
        /// <param name="hint">The tool tip of this property.</param>
        /// <param name="value">The value of the property.</param>
        /// <param name="visible">The label is visible of not.</param>
        /// <param name="enabled">The control is draggable or not.</param>
        /// <param name="selected">to see whether it is selected.</param>
        /// <param name="customizedControlType">is for customized property control.</param>
        public ValuePropertyLabel( string id, string name, string hint, string value, bool visible, bool enabled, bool selected, string customizedControlType )
        {
            // ID is set before Init runs, so Init does not replace it.
            ID = id;
            Init( name, hint, value, visible, enabled, selected, customizedControlType, null );
        }
    }
}
