namespace Braveren.AppFramework
{
    /// <summary>
    /// This is the template interface for ValuePropertyRange
    /// </summary>
    /// <typeparam name="TValue">
    /// The type of ValuePropertyRange's Value
    /// </typeparam>
    /// <typeparam name="TRange">
    /// The type of ValuePropertyRange's maximum and minimum
    /// </typeparam>
    internal interface IValuePropertyRange<TValue,TRange>
    {
        /// <value> <see cref="ValuePropertyRange[TValue]"/> Minimum property is the minimum value of this valuePropertyRange.</value>
        TRange MinRange
        {
            // The bounds use TRange, which may differ from the TValue of the value itself.
            get;
            set;
        }

        /// <value> <see cref="ValuePropertyRange[TValue]"/> Maximum property is the maximum value of this valuePropertyRange.</value>
        TRange MaxRange
        {
            // Nothing in this interface forces MaxRange to be at least MinRange; Init takes both
            // together with the default value in a single call.
            get;
            set;
        }

        /// <summary>
        /// Initializes the properties of this object.
        /// </summary>
        /// <param name="name">The name of the object.</param>
        /// <param name="hint">The hint (tool tip) of this object.</param>
        /// <param name="min">The minimum value of this object.</param>
        /// <param name="max">The maximum value of this object.</param>
        /// <param name="defaultValue">The default value of this object value.</param>
        /// <param name="visible">if true, the newly created object will be visible.</param>
        /// <param name="enabled">if true, the newly created object will be visible.</param>
        /// <param name="selected">if true, the newly created object will be selected in the PropertyGrid.</param>
        /// <param name="customizedControlType">The string of CustomizedControlType, if this property is not null, control will be changed to the specified control type.</param>
        /// <param name="change">Event callback if a value changes.</param>
        void Init(string name, string hint, TRange min, TRange max, TValue defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change);
    }
}
