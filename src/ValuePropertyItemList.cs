/*
 * Models a list of strings with one selected entry and an optional block of recently picked
 * entries shown ahead of the full list. When recent items exist, the displayed list is made of the
 * recent items, then a null separator, then all items, so the displayed index equals the plain
 * index plus the recent count plus 1. SelectedItem holds the plain index and ValueSelectedIndex
 * the displayed one. Each setter updates the other through RefreshSelectedIndex or
 * RefreshSelectedItem, and picking a displayed index rebuilds the recent block when that feature
 * is on.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Braveren.AppFramework
{
    [Serializable]
    public class ValuePropertyItemListValue
    {
        private ObservableCollection<string> mItemList = new ObservableCollection<string>() { };
        private ObservableCollection<string> mToolTipList = new ObservableCollection<string>() { };

        /// <summary>
        /// Recently picked entries, newest first; RefreshRecentItems keeps at most
        /// MaxRecentItemCount of them.
        /// </summary>
        private ObservableCollection<string> mRecentItemList = new ObservableCollection<string>() { };

        public ObservableCollection<string> ItemList
        {
            get { return mItemList; }
        }
        public ObservableCollection<string> ToolTipList
        {
            get { return mToolTipList; }
        }
        public ObservableCollection<string> RecentItemList
        {
            get { return mRecentItemList; }
        }
    }

	[Serializable]
	public class ValuePropertyItemList : ValuePropertyRange<ValuePropertyItemListValue, int>
	{
		protected int _valueSelectedIndex;

		protected bool _isNeedRecentItems;

		/// <summary>
		/// Largest number of recent items kept at the front of the displayed list.
		/// </summary>
		protected const int MaxRecentItemCount = 2;

		/// <summary>
		/// A null entry in ItemList marks the end of the recent block.
		/// </summary>
		protected const string SeparatorText = null;

		protected int _selectedItem = -1;

		protected int _defaultItem = -1;

		/// <summary>
		/// Cleared while RefreshRecentItems rewrites the list, so a ValueSelectedIndex set during
		/// that rewrite does not start another refresh.
		/// </summary>
		protected bool _isNeedRefreshRecentItems = true;
		/// <summary>
		/// Both bounds and Count read the displayed list, so they include any recent items and the
		/// separator.
		/// </summary>
		public override int MaxRange => Value.ItemList.Count;

		public override int MinRange => 0;

		public int Count => Value.ItemList.Count;

		public int SelectedItem
		{
			get
			{
				return _selectedItem;
			}
			set
			{
				// Values past the end are cut to the last displayed index; negative values pass
				// through unchanged.
				int index = Math.Min(value, Count - 1);
				if (index != _selectedItem)
				{
					_selectedItem = index;
					OnChange("SelectedItem");
					RefreshSelectedIndex();
				}
			}
		}

		public int ValueSelectedIndex
		{
			get
			{
				return _valueSelectedIndex;
			}
			set
			{
				int index = Math.Min(value, Count - 1);
				if (index != _valueSelectedIndex)
				{
					_valueSelectedIndex = index;
					// The recent block is rebuilt first because that moves the picked entry and
					// resets _valueSelectedIndex; only then is the plain index derived from the
					// new position.
					if (IsNeedRecentItems && _isNeedRefreshRecentItems)
					{
						RefreshRecentItems(_valueSelectedIndex);
					}
					if (_isNeedRefreshRecentItems)
					{
						RefreshSelectedItem();
					}
					OnPropertyChanged("ValueSelectedIndex");
				}
			}
		}

		public virtual int DefaultItem
		{
			get
			{
				return _defaultItem;
			}
			set
			{
				_defaultItem = Math.Min(value, Count - 1);
			}
		}

		public override bool IsDefault => _selectedItem == _defaultItem;

		public bool IsNeedRecentItems
		{
			get
			{
				return _isNeedRecentItems;
			}
			set
			{
				if (_isNeedRecentItems != value)
				{
					_isNeedRecentItems = value;
				}
			}
		}

		public ValuePropertyItemList()
		{
		}

		public ValuePropertyItemList(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			Init(name, hint, new ValuePropertyItemListValue(), visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyItemList(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, new ValuePropertyItemListValue(), visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyItemList(string id, string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change, bool isNeedRecentItems)
		{
			ID = id;
			IsNeedRecentItems = isNeedRecentItems;
			Init(name, hint, new ValuePropertyItemListValue(), visible, enabled, selected, customizedControlType, change);
		}

		protected override ValuePropertyItemListValue GetRangedValue(ValuePropertyItemListValue value)
		{
			return value;
		}

		protected override bool Equal(ValuePropertyItemListValue value1, ValuePropertyItemListValue value2)
		{
			// Reference comparison: the value differs only when another ItemListValue object is
			// assigned, not when its items change.
			return value1 == value2;
		}

		protected override bool MinGreaterThanMax(int min, int max)
		{
			return min > max;
		}

		public void AddItem(string item)
		{
			Value.ItemList.Add(item);
		}

		public void AddToolTip(string item)
		{
			Value.ToolTipList.Add(item);
		}

		public void Clear()
		{
			Value.ItemList.Clear();
			Value.RecentItemList.Clear();
		}

		public void ClearToolTip()
		{
			Value.ToolTipList.Clear();
		}

		public string this[int index] => Value.ItemList[index];

		public override void TextToValue(string text)
		{
			try
			{
				// The text is the plain index as a number; text that cannot be parsed is ignored.
				SelectedItem = int.Parse(text, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
		}

		public override string ValueToText()
		{
			return _selectedItem.ToString();
		}

		public override void ResetValueToDefault()
		{
			// The stored index, not DefaultItem, which a mapped list reports as a mapped value.
			SelectedItem = _defaultItem;
			if (Value.RecentItemList.Count > 0 && _defaultItem >= 0)
			{
				// Example: a default of 1 with two recent items gives displayed index 1 + 2 + 1 =
				// 4.
				_valueSelectedIndex = _defaultItem + Value.RecentItemList.Count + 1;
			}
			else
			{
				_valueSelectedIndex = _defaultItem;
			}
			OnPropertyChanged("ValueSelectedIndex");
		}

		public void RefreshSelectedItem()
		{
			if (_valueSelectedIndex <= Value.ItemList.Count - 1)
			{
				if (Value.RecentItemList.Count > 0 && _valueSelectedIndex >= 0)
				{
					// With recent items present, the displayed entry is looked up by its text, so
					// picking a recent entry selects its copy in the full list.
					SelectedItem = GetActualIndex(Value.ItemList[_valueSelectedIndex]);
				}
				else
				{
					SelectedItem = _valueSelectedIndex;
				}
			}
		}

		public void RefreshSelectedIndex()
		{
			if (Value.RecentItemList.Count > 0 && SelectedItem >= 0)
			{
				_valueSelectedIndex = SelectedItem + Value.RecentItemList.Count + 1;
			}
			else
			{
				_valueSelectedIndex = SelectedItem;
			}
			OnPropertyChanged("ValueSelectedIndex");
		}

		public int GetActualIndex(string name)
		{
			// Finds every position of the name and keeps only those past the separator, which sits
			// at the index equal to the recent count.
			var list = new List<string>(Value.ItemList).Select((string v, int i) => new { index = i, value = v }).Where(x => name.Equals(x.value)).Select(x => x.index)
				.ToList()
				.Select((int v, int i) => new { value = v })
				.Where(x => x.value > Value.RecentItemList.Count).ToList();
			// A name that is missing from the full list, or found in it more than once, yields 0.
			if (list.Count > 1 || list.Count == 0)
			{
				return 0;
			}
			if (list.Count == 1 && list[0] != null)
			{
				if (Value.RecentItemList.Count > 0)
				{
					// Example: with recent [B] and items [B, null, A, B, C], B sits at 0 and 3;
					// only 3 passes, and 3 - 2 gives plain index 1.
					return list[0].value - (Value.RecentItemList.Count + 1);
				}
				return list[0].value;
			}
			return 0;
		}

		public void RefreshRecentItems(int selectedItem)
		{
			// Out-of-range indices, and any index below 2 while the separator is present, leave
			// the lists untouched.
			if (selectedItem >= 0 && selectedItem <= Value.ItemList.Count - 1 && (!Value.ItemList.Contains(SeparatorText) || selectedItem >= 2))
			{
				_isNeedRefreshRecentItems = false;
				string item = Value.ItemList[selectedItem];
				// Strips the separator and the old recent block so that ItemList holds only the
				// plain items, and shifts selectedItem to its plain index.
				if (Value.ItemList.Contains(SeparatorText))
				{
					Value.ItemList.Remove(SeparatorText);
					for (int i = 0; i < Value.RecentItemList.Count; i++)
					{
						Value.ItemList.RemoveAt(0);
					}
					selectedItem -= Value.RecentItemList.Count + 1;
				}
				// A new item goes to the front while fewer than two are held; in a full block, a
				// repeated item moves to the front and a new item replaces the older one at index
				// 1.
				if (Value.RecentItemList.Count < MaxRecentItemCount && !Value.RecentItemList.Contains(item))
				{
					Value.RecentItemList.Insert(0, item);
				}
				else if (Value.RecentItemList.Count == MaxRecentItemCount && Value.RecentItemList.Contains(item))
				{
					Value.RecentItemList.Remove(item);
					Value.RecentItemList.Insert(0, item);
				}
				else if (Value.RecentItemList.Count == MaxRecentItemCount)
				{
					Value.RecentItemList.RemoveAt(1);
					Value.RecentItemList.Insert(0, item);
				}
				if (Value.RecentItemList.Count > 0)
				{
					// Example: picking B (plain index 1) from [A, B, C] gives [B, null, A, B, C]
					// and displayed index 1 + 1 + 1 = 3.
					for (int j = 0; j < Value.RecentItemList.Count; j++)
					{
						Value.ItemList.Insert(j, Value.RecentItemList[j]);
					}
					Value.ItemList.Insert(Value.RecentItemList.Count, SeparatorText);
					// The displayed index follows the picked item to its place in the rebuilt list.
					_valueSelectedIndex = selectedItem + Value.RecentItemList.Count + 1;
				}
				_isNeedRefreshRecentItems = true;
			}
		}
	}
}
