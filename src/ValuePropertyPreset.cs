/*
 * Provides a named preset value for a property, and a comparer that sorts custom presets after the
 * others and orders the rest by name.
 */
using System;
using System.Collections;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyPreset<T>
	{
		public bool IsOverriden { get; set; }

		public string Name { get; set; }

		public T Value { get; set; }

		public bool IsCustom { get; set; }

		/// <summary>
		/// A name-only preset keeps Value at default(T) and sets IsOverriden to false; the other
		/// constructor sets it to true.
		/// </summary>
		public ValuePropertyPreset(string name, bool isCustom)
		{
			Name = name;
			IsCustom = isCustom;
			IsOverriden = false;
		}

		public ValuePropertyPreset(string name, T value, bool isEditable)
		{
			Name = name;
			Value = value;
			IsCustom = isEditable;
			IsOverriden = true;
		}
	}

	public class PresetsComparer<T> : IComparer
	{
		/// <summary>
		/// Both arguments must be ValuePropertyPreset&lt;T&gt; of the same T, or the casts throw.
		/// </summary>
		public int Compare(object x, object y)
		{
			ValuePropertyPreset<T> presetX = (ValuePropertyPreset<T>)x;
			ValuePropertyPreset<T> presetY = (ValuePropertyPreset<T>)y;
			// A custom preset goes after a named one; two of the same kind are ordered by name.
			if (presetX.IsCustom != presetY.IsCustom)
			{
				return presetX.IsCustom ? 1 : -1;
			}
			return StringComparer.Ordinal.Compare(presetX.Name, presetY.Name);
		}
	}
}
