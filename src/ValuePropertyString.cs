/*
 * Holds a string together with a maximum length that cuts longer values, a minimum length that is
 * only stored and exposed, a display line count and a collapse flag. Constructors set these limits
 * and then pass the rest to Init.
 */
using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyString : ValueProperty<string>
	{
		private int _MaxChars;
		private int _MinChars;
		private bool _canCollapse;
		/// <summary>
		/// One line unless a constructor sets another count.
		/// </summary>
		protected ushort _DisplayLines = 1;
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

		public ushort DisplayLines => _DisplayLines;

		/// <summary>
		/// MaxChars and MinChars stay 0 unless a constructor sets them.
		/// </summary>
		public int MaxChars => _MaxChars;

		public int MinChars => _MinChars;

		public ValuePropertyString()
		{
		}

		/// <summary>
		/// Sets Name and Value directly without calling Init.
		/// </summary>
		public ValuePropertyString(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public ValuePropertyString(string id, string name, string value)
		{
			Name = name;
			Value = value;
			ID = id;
		}

		public ValuePropertyString(string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			Init(name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
		}

		public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
		}

		public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ushort DisplayLines, int MaxChars, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			// The limits are stored before Init is called, so they already hold while Init runs.
			_DisplayLines = DisplayLines;
			_MaxChars = MaxChars;
			Init(name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
		}

		public ValuePropertyString(string id, string name, string hint, string defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ushort DisplayLines, int MinChars, int MaxChars, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			_DisplayLines = DisplayLines;
			_MinChars = MinChars;
			_MaxChars = MaxChars;
			Init(name, hint, defaultValue, visible, enabled, selected, updateOnEveryKey, customizedControlType, change);
		}

		protected override bool Equal(string value1, string value2)
		{
			return value1 == value2;
		}

		public override void TextToValue(string text)
		{
			// No parsing is done; the text becomes the value as it is.
			Value = text;
		}

		protected override string GetRangedValue(string value)
		{
			// A MaxChars of 0 means no limit, and null or empty text passes through; with MaxChars
			// 5, "abcdefghi" gives "abcde".
			if (_MaxChars != 0 && !string.IsNullOrEmpty(value) && value.Length > _MaxChars)
			{
				value = value.Remove(_MaxChars);
			}
			return value;
		}
	}
}
