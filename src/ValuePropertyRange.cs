using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Adds a lower and upper bound to ValueProperty. The bounds are kept in
    /// ValuePropertyValueRanges; clamping into them is left to each subclass's GetRangedValue.
    /// </summary>
    [Serializable]
    public abstract class ValuePropertyRange<TValue, TRange> : ValueProperty<TValue>, IValuePropertyRange<TValue, TRange>
    {
        private ValuePropertyValueRanges<TRange> _Range;

        /// <summary>
        /// Setting a bound does not re-clamp the current value; the next value set is clamped.
        /// </summary>
        public virtual TRange MinRange
        {
            get { return _Range.MinRange; }
            set
            {
                _Range.MinRange = value;
                OnPropertyChanged("MinRange");
            }
        }

        public virtual TRange MaxRange
        {
            get { return _Range.MaxRange; }
            set
            {
                _Range.MaxRange = value;
                OnPropertyChanged("MaxRange");
            }
        }

        /// <summary>
        /// True when the pair is inverted for this kind of range.
        /// </summary>
        protected abstract bool MinGreaterThanMax(TRange min, TRange max);

        protected ValuePropertyRange() { }

        /// <summary>
        /// The bounds are set first, so the default is clamped into the new range.
        /// </summary>
        public void Init(string name, string hint, TRange min, TRange max, TValue defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
        {
            SetRange(name, min, max);
            Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
        }

        public void Init(string name, string hint, TRange min, TRange max, TValue defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change, string tooltip)
        {
            SetRange(name, min, max);
            Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change, tooltip);
        }

        /// <summary>
        /// An inverted pair is only reported; it is kept as given.
        /// </summary>
        private void SetRange(string name, TRange min, TRange max)
        {
            if (MinGreaterThanMax(min, max))
            {
                DebugLog.Trace(DebugUser.Af.Default.Warning, "ValuePropertyRange::Init(): '{0}' has min {1} greater than max {2}\n", name, min, max);
            }
            MinRange = min;
            MaxRange = max;
        }
    }
}
