/*
 * Holds a byte array as a property value and compares two arrays by their content, so a change
 * counts only when the bytes differ.
 */
using System;
using System.Linq;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyBinary : ValueProperty<byte[]>
	{
		public ValuePropertyBinary()
		{
		}

		public override void ResetValueToDefault()
		{
			Value = Default;
		}

		/// <summary>
		/// Sets Name and Value directly without calling Init, so the hint, the default and the
		/// other settings keep their initial values.
		/// </summary>
		public ValuePropertyBinary(string name, byte[] value)
		{
			Name = name;
			Value = value;
		}

		public ValuePropertyBinary(string id, string name, byte[] value)
		{
			Name = name;
			Value = value;
			ID = id;
		}

		public ValuePropertyBinary(string name, string hint, byte[] defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			Init(name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
		}

		public ValuePropertyBinary(string id, string name, string hint, byte[] defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
		}

		/// <summary>
		/// Two nulls are equal and a single null is not; the length test returns early before
		/// SequenceEqual compares byte by byte, so {1,2} equals {1,2} but not {1,2,3}.
		/// </summary>
		protected override bool Equal(byte[] left, byte[] right)
		{
			if (left == null && right == null)
			{
				return true;
			}
			if (left == null || right == null)
			{
				return false;
			}
			if (left.Length != right.Length)
			{
				return false;
			}
			return left.SequenceEqual(right);
		}
	}
}
