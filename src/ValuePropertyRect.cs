/*
 * Holds a rectangle bounded below by a minimum size and above by a maximum rectangle.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyRect : ValuePropertyRange<Rect, Rect>
	{
		public ValuePropertyRect()
		{
		}

		public ValuePropertyRect(string name, string hint, Rect min, Rect max, Rect defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			Init(name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyRect(string id, string name, string hint, Rect min, Rect max, Rect defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, min, max, defaultValue, visible, enabled, selected, customizedControlType, change);
		}

		protected override Rect GetRangedValue(Rect value)
		{
			Rect rect = value;
			// Grows the size up to the minimum, then cuts it to the max rectangle: (0,0,5,5) with
			// min 10x10 and max (0,0,8,20) gives (0,0,8,10). The position of the min is not used.
			rect.Height = Math.Max(value.Height, MinRange.Height);
			rect.Width = Math.Max(value.Width, MinRange.Width);
			// If the rectangle lies wholly outside MaxRange, Intersect turns it into Rect.Empty.
			rect.Intersect(MaxRange);
			return rect;
		}

		protected override bool Equal(Rect value1, Rect value2)
		{
			return value1 == value2;
		}

		protected override bool MinGreaterThanMax(Rect min, Rect max)
		{
			// Only the min's size is used, so it must fit in the max rectangle.
			return min.Width > max.Width || min.Height > max.Height;
		}
	}
}
