/*
 * Extends the item list so callers can read and set the selection and the default as external
 * codes, where Mapping[i] is the code for plain list position i. Reading looks the position up in
 * Mapping. Writing searches Mapping for the code and stores the first matching position.
 */
namespace Braveren.AppFramework
{
	[System.Serializable]
	public class ValuePropertyMappedItemList : ValuePropertyItemList
	{
		private bool _canCollapse;
		private bool _replaceStereoValue;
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

		public int[] Mapping { get; set; }

		public int MappedSelectedItem
		{
			get
			{
				int selectedItem = SelectedItem;
				// With no mapping, or with an index past its end, the plain index is returned
				// unchanged.
				if (Mapping == null || selectedItem >= Mapping.Length)
				{
					return selectedItem;
				}
				return Mapping[selectedItem];
			}
			set
			{
				if (Mapping != null)
				{
					// Before the lookup these codes are replaced: 12, 13 and 14 become 4, and 15
					// becomes 2.
					if (_replaceStereoValue)
					{
						if (value == 12 || value == 13 || value == 14)
						{
							value = 4;
						}
						else if (value == 15)
						{
							value = 2;
						}
					}
					// Example: with Mapping {10, 20, 30}, the value 20 gives index 1; a code not
					// found in Mapping is used as a plain index as it is.
					for (int i = 0; i < Mapping.Length; i++)
					{
						if (value == Mapping[i])
						{
							value = i;
							break;
						}
					}
				}
				if (SelectedItem != value)
				{
					SelectedItem = value;
				}
			}
		}

		public override int DefaultItem
		{
			get
			{
				int defaultItem = base.DefaultItem;
				if (Mapping == null || defaultItem >= Mapping.Length)
				{
					return defaultItem;
				}
				return Mapping[defaultItem];
			}
			set
			{
				// Does the same reverse lookup as MappedSelectedItem, but without the code
				// replacement.
				if (Mapping != null)
				{
					for (int i = 0; i < Mapping.Length; i++)
					{
						if (value == Mapping[i])
						{
							value = i;
							break;
						}
					}
				}
				base.DefaultItem = value;
			}
		}

		public bool ReplaceStereoValue
		{
			get
			{
				return _replaceStereoValue;
			}
			set
			{
				if (_replaceStereoValue != value)
				{
					_replaceStereoValue = value;
				}
			}
		}

		public ValuePropertyMappedItemList(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			Init(name, hint, new ValuePropertyItemListValue(), visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyMappedItemList(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, new ValuePropertyItemListValue(), visible, enabled, selected, customizedControlType, change);
		}
	}
}
