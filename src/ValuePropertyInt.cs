using System;
using System.Globalization;

namespace Braveren.AppFramework
{
    /// <summary>
    /// ValuePropertyInt is designed to be an interior properties of an ValuePropertyBag.
    /// A value of ValuePropertyInt is an integer which is limited in a scale.
    /// </summary>
    [Serializable]
    public class ValuePropertyInt : ValuePropertyRange<int, int>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ValuePropertyInt()
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of this property.</param>
        /// <param name="min">The minimum scale of the value.</param>
        /// <param name="max">The maximum scale of the value.</param>
        /// <param name="value"> Initial value of the option. </param>
        public ValuePropertyInt(string name, int min, int max, int value)
        {
            // The range is set before the value, so the value is clamped against this range rather
            // than the previous one.
            Name = name;
            MinRange = min;
            MaxRange = max;
            // Following the order of the lines above, when min > max the value may be clamped
            // unexpectedly.
            Value = value;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Id of this property.</param>
        /// <param name="name">Name of this property.</param>
        /// <param name="min">The minimum scale of the value.</param>
        /// <param name="max">The maximum scale of the value.</param>
        /// <param name="value"> Initial value of the option. </param>
        public ValuePropertyInt(String id, string name, int min, int max, int value)
        {
            ID = id;
            Name = name;
            MinRange = min;
            MaxRange = max;
            Value = value;
        }
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of this property.</param>
        /// <param name="hint">The tool tip of this property.</param>
        /// <param name="min">The minimum scale of the value.</param>
        /// <param name="max">The maximum scale of the value.</param>
        /// <param name="defaultValue"> Initial value of the option. </param>
        /// <param name="visible">to see whether it is visible.</param>
        /// <param name="enabled">to see whether it is enabled.</param>
        /// <param name="selected">to see whether it is selected.</param>
        /// <param name="customizedControlType">is for customized property control.</param>
        /// <param name="change"> Notification method is called to aware the value has been changed by user. </param>
        public ValuePropertyInt( string name, string hint, int min, int max, int defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change )
        {
            Init( name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change );
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Id of this property.</param>
        /// <param name="name">Name of this property.</param>
        /// <param name="hint">The tool tip of this property.</param>
        /// <param name="min">The minimum scale of the value.</param>
        /// <param name="max">The maximum scale of the value.</param>
        /// <param name="defaultValue"> Initial value of the option. </param>
        /// <param name="visible">to see whether it is visible.</param>
        /// <param name="enabled">to see whether it is enabled.</param>
        /// <param name="selected">to see whether it is selected.</param>
        /// <param name="customizedControlType">is for customized property control.</param>
        /// <param name="change"> Notification method is called to aware the value has been changed by user. </param>
        public ValuePropertyInt( String id, string name, string hint, int min, int max, int defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change )
        {
            ID = id;
            Init( name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change );
        }

        public ValuePropertyInt( String id, string name, string hint, int min, int max, int defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change, string tooltip )
        {
            ID = id;
            Init( name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change, tooltip );
        }

        /// <summary>
        /// Check whether the value is in scale.
        /// </summary>
        /// <param name="value">the value to be checked.</param>
        /// <returns>a valid value.</returns>
        protected override int GetRangedValue(int value)
        {
            // if range == 0, don't check anything...
            if ( MinRange == 0 && MaxRange == 0 )
            {
                return value;
            }

            // Values outside the range are clamped to the nearest limit. With range 0 to 100, 150
            // becomes 100 and -5 becomes 0. Upper bound first: if min > max, a value above max
            // returns MaxRange.
            if ( value > MaxRange )
            {
                return MaxRange;
            }

            if ( value < MinRange )
            {
                return MinRange;
            }

            return value;
        }

        /// <summary>
        /// check whether two values are equal.
        /// </summary>
        /// <param name="value1">value</param>
        /// <param name="value2">value</param>
        /// <returns>if equal, return true, or return false</returns>
        protected override bool Equal(int value1, int value2)
        {
            return value1 == value2;
        }

        /// <summary>
        /// check whether min is grater than max.
        /// </summary>
        /// <param name="min">min value</param>
        /// <param name="max">max value</param>
        /// <returns>if greater, return true, or return false.</returns>
        protected override bool MinGreaterThanMax(int min, int max)
        {
            return min > max;
        }

        /// <summary>
        /// converts text to value.
        /// </summary>
        /// <param name="text">text.</param>
        public override void TextToValue(string text)
        {
            try
            {
                // The text is parsed with the invariant culture, to match how the value is written
                // out. Text that does not parse or is out of range leaves the value unchanged.
                Value = int.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Control the up and down increase or decrese value.
        /// </summary>
        public int UpDownGranularity
        {
            get
            {
                return _UpDownGranularity;
            }
            set
            {
                _UpDownGranularity = value;
            }
        }

        /// <summary>
        /// Get the decimal precision which is used for showing the decimal amount.
        /// </summary>
        public int DecimalPrecision
        { 
            get
            {
                // Integers are always shown with zero decimal places.
                return 0;
            }

        }

        /// <summary>
        /// store slider converter param.
        /// </summary>
        public object ControlConverterParam
        {
            // Holds an untyped converter parameter; a LinearValueConverterParam is one kind of
            // value it can hold.
            set;
            get;
        }

        /// <summary>
        /// store textbox converter param
        /// </summary>
        public object TextConverterParam
        {
            set;
            get;
        }

        /// <summary>
        /// store string converter param.
        /// </summary>
        public object StringConverterParam
        {
            set;
            get;
        }

        /// <summary>
        /// store slider bg start color.
        /// </summary>
        public object BgStartColor
        {
            set;
            get;
        }

        /// <summary>
        /// store slider bg center color.
        /// </summary>
        public object BgCenterColor
        {
            set;
            get;
        }

        /// <summary>
        /// store slider bg end color.
        /// </summary>
        public object BgEndColor
        {
            set;
            get;
        }

        /// <summary>
        /// store the increase value when up and down command executes.
        /// </summary>
        private int _UpDownGranularity = 1;
    }


    /// <summary>
    /// ValuePropertyIntCaptionedRange is designed to be an interior property of an ValuePropertyBag.
    /// It's provide the same function with ValuePropertyInt except that the user can assign the captions for the min and max range 
    /// through <see cref="MinRangeCaption" /> and <see cref="MaxRangeCaption" /> respectively.
    /// </summary>
    [Serializable]
    public class ValuePropertyIntCaptionedRange : ValuePropertyInt
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ID">property ID</param>
        /// <param name="name">property name</param>
        /// <param name="hint">help tip</param>
        /// <param name="minRangeCaption">The caption for minimum range value</param>
        /// <param name="maxRangeCaption">The caption for maximum range value</param>
        /// <param name="min">The minimum scale of the value.</param>
        /// <param name="max">The maximum scale of the value.</param>
        /// <param name="defaultValue">Initial value of this property.</param>
        /// <param name="visible">to see whether it is visible.</param>
        /// <param name="enabled">to see whether it is enabled.</param>
        /// <param name="selected">to see whether it is selected.</param>
        /// <param name="customizedControlType">is for customized property control.</param>
        /// <param name="change">notification method is called to aware the value has been changed by user.</param>
        public ValuePropertyIntCaptionedRange(string ID, string name, string hint, string minRangeCaption, string maxRangeCaption, int min, int max, int defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
            : base(ID, name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change)
        {
            // The captions are set after the base constructor, so they are still null while the
            // base initialization runs.
            MinRangeCaption = minRangeCaption;
            MaxRangeCaption = maxRangeCaption;
        }

        /// <summary>
        /// Gets or sets the caption for the minimum range value.
        /// </summary>
        public string MinRangeCaption { get; set; }

        /// <summary>
        /// Gets or sets the caption for the maximum range value.
        /// </summary>
        public string MaxRangeCaption { get; set; }        
    }
}
