/*
 * Holds a frame rate as a double clamped to a range, plus a list of named presets that can be
 * added from a double, a boxed value or text. Text is parsed with the invariant culture. Text that
 * fails to parse is logged and otherwise ignored, both in TextToValue and in the text overload of
 * AddPreset.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyFramerate : ValuePropertyRange<double, double>, ICanAddPresets
	{
		private ObservableCollection<ValuePropertyPreset<double>> _presets = new ObservableCollection<ValuePropertyPreset<double>>();

		public ObservableCollection<ValuePropertyPreset<double>> Presets => _presets;

		public ValuePropertyFramerate()
		{
		}

		public ValuePropertyFramerate(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			// The default rate is 0.0.
			Init(name, hint, 0.0, visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyFramerate(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, 0.0, visible, enabled, selected, customizedControlType, change);
		}

		protected override bool Equal(double value1, double value2)
		{
			return value1 == value2;
		}

		public override void TextToValue(string text)
		{
			if (double.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
			{
				Value = result;
			}
			else
			{
				DebugLog.Trace(DebugUser.Af.Default.Error, $"Cannot parse double value from string \"{text}\"");
			}
		}

		public override string ValueToText()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// The object must hold a boxed double; the cast throws for any other type, such as a boxed
		/// int.
		/// </summary>
		public void AddPreset(string name, object framerate, bool isEditable)
		{
			AddPreset(name, (double)framerate, isEditable);
		}

		public void AddPreset(string name, double framerate, bool isEditable)
		{
			Presets.Add(new ValuePropertyPreset<double>(name, framerate, isEditable));
		}

		/// <summary>
		/// A name-only preset keeps Value at default(double), which is 0.
		/// </summary>
		public void AddPreset(string name, bool isEditable)
		{
			Presets.Add(new ValuePropertyPreset<double>(name, isEditable));
		}

		/// <summary>
		/// Uses exact ==, so only a preset holding the identical double counts.
		/// </summary>
		public bool IsPresetExist(double framerate)
		{
			bool result = false;
			foreach (ValuePropertyPreset<double> preset in Presets)
			{
				if (preset.Value == framerate)
				{
					result = true;
					break;
				}
			}
			return result;
		}

		public void AddPreset(string name, string textValue, bool isEditable)
		{
			if (double.TryParse(textValue, NumberStyles.Any, CultureInfo.InvariantCulture, out var result))
			{
				AddPreset(name, result, isEditable);
			}
			else
			{
				DebugLog.Trace(DebugUser.Af.Default.Error, $"Cannot parse double value from string \"{textValue}\"");
			}
		}

		protected override bool MinGreaterThanMax(double min, double max)
		{
			return min > max;
		}

		protected override double GetRangedValue(double value)
		{
			// Example: with a range of 1 to 120, 240 gives 120 and 0 gives 1.
			return Math.Max(MinRange, Math.Min(value, MaxRange));
		}
	}
}
