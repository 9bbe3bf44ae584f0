/*
 * Holds a list of strings as the value, together with an optional list of predefined entries, the
 * text of a pending new entry and a fixed number of display lines. Equality ignores order, and
 * text output wraps each entry in angle brackets, so [a, b] becomes "<a><b>".
 */
using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyMultiEntryString : ValueProperty<IList<string>>
	{
		private IList<string> _PredefinedEntries;

		protected ushort _DisplayLines;

		private string _NewEntryText = "";
		public string NewEntryText
		{
			get
			{
				return _NewEntryText;
			}
			set
			{
				if (_NewEntryText != value)
				{
					_NewEntryText = value;
					OnPropertyChanged("NewEntryText");
				}
			}
		}

		public IList<string> PredefinedEntries
		{
			get
			{
				return _PredefinedEntries;
			}
			set
			{
				if (_PredefinedEntries != value)
				{
					_PredefinedEntries = value;
					OnPropertyChanged("PredefinedEntries");
				}
			}
		}

		public ushort DisplayLines => _DisplayLines;

		public ValuePropertyMultiEntryString()
		{
		}

		public ValuePropertyMultiEntryString(string id, string name, string hint, IList<string> defaultvalue, bool visible, bool enabled, bool selected, string customizedControlType, ushort DisplayLines, ValuePropertyBase.ChangeEventHandler change)
		{
			// ID and the display line count are set after Init, and DisplayLines has no setter.
			Init(name, hint, defaultvalue, visible, enabled, selected, customizedControlType, change);
			ID = id;
			_DisplayLines = DisplayLines;
		}

		protected override bool Equal(IList<string> value1, IList<string> value2)
		{
			if (value1 == null && value2 == null)
			{
				return true;
			}
			if (value1 == null && value2 != null)
			{
				return false;
			}
			if (value1 != null && value2 == null)
			{
				return false;
			}
			if (value1.Count != value2.Count)
			{
				return false;
			}
			// Checks the count and that each entry of the first list appears in the second, so
			// order is ignored: [a, b] equals [b, a], and [a, a] also equals [a, b].
			foreach (string item in value1)
			{
				if (!value2.Contains(item))
				{
					return false;
				}
			}
			return true;
		}

		public override string ValueToText()
		{
			string text = "";
			for (int i = 0; i < Value.Count; i++)
			{
				text = text + "<" + Value[i] + ">";
			}
			return text;
		}
	}
}
