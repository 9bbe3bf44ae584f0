namespace Braveren.AppFramework
{
    /// <summary>
    /// The template interface for ValuePropertyValue
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of ValuePropertyRange's Value
    /// </typeparam>
    internal interface IValuePropertyValue<TValue>
    {
        /// <value> <see cref="ValuePropertyValue[TValue]"/> Value property is the current value of this property.</value>
        TValue Value { get; set; }

        /// <value> <see cref="ValuePropertyValue[TValue]"/> Default property is the default value of this property.</value>
        TValue Default { get; set; }

        /// <value>Gets the value if the value is the default</value>
        bool IsDefault { get; }

        /// <summary>
        /// Initializes the properties of this object.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="hint">The hint (tool tip) of this object.</param>
        /// <param name="defaultValue">The default value of this object value.</param>
        /// <param name="visible">if true, the newly created object will be visible.</param>
        /// <param name="enabled">if true, the newly created object will be visible.</param>
        /// <param name="selected">if true, the newly created object will be selected in the PropertyGrid.</param>
        /// <param name="customizedControlType">The string of CustomizedControlType, if this property is not null, control will be changed to the specified control type.</param>
        /// <param name="change">Event callback if a value changes.</param>
        void Init(string name, string hint, TValue defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change);
    }
}
