/*
 * Holds a width and a height, each clamped to its own range, plus named size presets added from a
 * Size, a boxed Size or text. Parse failures in TextToValue and in the text overload of AddPreset
 * are logged and leave the state as it was.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertySize : ValuePropertyRange<Size, Size>, ICanAddPresets
	{
		private ObservableCollection<ValuePropertyPreset<Size>> _presets = new ObservableCollection<ValuePropertyPreset<Size>>();

		public ObservableCollection<ValuePropertyPreset<Size>> Presets => _presets;

		public ValuePropertySize()
		{
		}

		public ValuePropertySize(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			// The default size is 0 by 0.
			Init(name, hint, new Size(0.0, 0.0), visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertySize(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, new Size(0.0, 0.0), visible, enabled, selected, customizedControlType, change);
		}

		protected override bool Equal(Size value1, Size value2)
		{
			return value1 == value2;
		}

		public override void TextToValue(string text)
		{
			try
			{
				// Size.Parse reads text such as "1920,1080", the form that ValueToText writes with
				// the invariant culture.
				Value = Size.Parse(text);
			}
			catch
			{
				DebugLog.Trace(DebugUser.Af.Default.Error, $"Cannot parse Size value from string \"{text}\"");
			}
		}

		public override string ValueToText()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The object must hold a boxed Size, or the cast throws.
		/// </summary>
		public void AddPreset(string name, object size, bool isEditable)
		{
			AddPreset(name, (Size)size, isEditable);
		}

		public void AddPreset(string name, Size size, bool isEditable)
		{
			Presets.Add(new ValuePropertyPreset<Size>(name, size, isEditable));
		}

		public void AddPreset(string name, bool isEditable)
		{
			Presets.Add(new ValuePropertyPreset<Size>(name, isEditable));
		}

		/// <summary>
		/// Compares both dimensions exactly; a name-only preset holds 0 by 0.
		/// </summary>
		public bool IsPresetExist(Size size)
		{
			bool result = false;
			foreach (ValuePropertyPreset<Size> preset in Presets)
			{
				if (preset.Value == size)
				{
					result = true;
					break;
				}
			}
			return result;
		}

		public void AddPreset(string name, string sizeTextValue, bool isEditable)
		{
			try
			{
				Size size = Size.Parse(sizeTextValue);
				AddPreset(name, size, isEditable);
			}
			catch
			{
				DebugLog.Trace(DebugUser.Af.Default.Error, $"Cannot parse Size value from string \"{sizeTextValue}\"");
			}
		}

		protected override bool MinGreaterThanMax(Size min, Size max)
		{
			// True when either dimension of min exceeds the same dimension of max.
			if (!(min.Width > max.Width))
			{
				return min.Height > max.Height;
			}
			return true;
		}

		protected override Size GetRangedValue(Size value)
		{
			// Each dimension is clamped on its own: with min 1x1 and max 1920x1080, a value of
			// 4000x0.5 gives 1920x1.
			return new Size(Math.Max(MinRange.Width, Math.Min(value.Width, MaxRange.Width)), Math.Max(MinRange.Height, Math.Min(value.Height, MaxRange.Height)));
		}
	}
}
