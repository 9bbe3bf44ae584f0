/*
 * Holds a double kept inside a range and snapped to a step size (the granularity), and derives
 * from that step how many decimals to show. GetRangedValue first snaps a value with
 * GetDisplayValue and then clamps it to MinRange and MaxRange. Text goes in and out using the
 * invariant culture.
 */
using System;
using System.Globalization;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyDouble : ValuePropertyRange<double, double>
	{
		private bool _canCollapse;
		/// <summary>
		/// NaN until it is set; its setter raises no notification.
		/// </summary>
		private double _UpDownGranularity = double.NaN;
		/// <summary>
		/// Step used for rounding; 0 turns rounding off. Constructors that take a granularity store
		/// its absolute value.
		/// </summary>
		private double _granularity = 0.01;
		public bool CanCollapse
		{
			get
			{
				return _canCollapse;
			}
			set
			{
				if (_canCollapse != value)
				{
					_canCollapse = value;
					OnChange("CanCollapse");
				}
			}
		}

		public double UpDownGranularity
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

		public double Granularity
		{
			get
			{
				return _granularity;
			}
			set
			{
				if (value != _granularity)
				{
					_granularity = value;
					// DecimalPrecision is derived from the step, so a change announces both
					// properties.
					OnPropertyChanged("Granularity");
					OnPropertyChanged("DecimalPrecision");
				}
			}
		}

		public int DecimalPrecision
		{
			get
			{
				// A zero step has no decimals to count, so a fixed 2 is returned.
				if (_granularity == 0.0)
				{
					return 2;
				}
				// Counts how many times the step must be multiplied by 10 to become whole: 0.25
				// goes to 2.5 and then 25, giving 2, while 1.0 gives 0.
				int precision = 0;
				double scaled = _granularity;
				// The cap of 6 ends the loop for steps that do not become whole within six
				// multiplications.
				while (precision < 6)
				{
					if (scaled - Math.Truncate(scaled) == 0.0)
					{
						break;
					}
					precision++;
					scaled *= 10.0;
				}
				return precision;
			}
		}

		public object ControlConverterParam { get; set; }

		public object TextConverterParam { get; set; }

		public object StringConverterParam { get; set; }

		public ValuePropertyDouble()
		{
		}

		public ValuePropertyDouble(string name, string hint, double min, double max, double defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			Init(name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyDouble(string id, string name, string hint, double min, double max, double defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyDouble(string name, string hint, double min, double max, double defaultValue, double granularity, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			_granularity = Math.Abs(granularity);
			Init(name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyDouble(string id, string name, string hint, double min, double max, double defaultValue, double granularity, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			_granularity = Math.Abs(granularity);
			Init(name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyDouble(string id, string name, string hint, double min, double max, double defaultValue, double granularity, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change, string tooltip)
		{
			ID = id;
			_granularity = Math.Abs(granularity);
			Init(name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change, tooltip);
		}

		protected override double GetRangedValue(double value)
		{
			// Snapping comes before clamping, so a value beyond the range ends exactly on MinRange
			// or MaxRange even if that bound is off the step grid.
			value = GetDisplayValue(value);
			if (value > MaxRange)
			{
				return MaxRange;
			}
			if (value < MinRange)
			{
				return MinRange;
			}
			return value;
		}

		protected override double GetDisplayValue(double value)
		{
			if (double.IsNaN(value))
			{
				// NaN is mapped to the lower bound instead of being passed on.
				return MinRange;
			}
			if (_granularity != 0.0)
			{
				// Rounds half away from zero to the nearest step. Example: 0.125 with step 0.05
				// gives Math.Truncate(2.5 + 0.5) * 0.05 = 0.15; -0.125 gives -0.15.
				value = Math.Truncate(value / _granularity + Math.Sign(value) * 0.5) * _granularity;
			}
			return value;
		}

		public override void SetMinRange(double value)
		{
			MinRange = value;
		}

		protected override bool Equal(double value1, double value2)
		{
			return value1 == value2;
		}

		protected override bool MinGreaterThanMax(double min, double max)
		{
			return min > max;
		}

		public override void TextToValue(string text)
		{
			try
			{
				// Text that fails to parse is ignored and leaves Value as it was.
				Value = double.Parse(text, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
		}

		public override string ValueToText()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
