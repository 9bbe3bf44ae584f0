/*
 * A string property used as a button: the value holds the button text, and Trigger raises a change
 * notification named "Trigger" without changing the value.
 */
using System;

namespace Braveren.AppFramework
{
	[Serializable]
	public class ValuePropertyTrigger : ValuePropertyString
	{
		/// <summary>
		/// A plain public field that raises no change notification.
		/// </summary>
		public int CustomizedBottonWidth;

		public ValuePropertyTrigger()
		{
		}

		public ValuePropertyTrigger(string name, string hint, string buttontext, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			Init(name, hint, buttontext, visible, enabled, selected, customizedControlType, change);
		}

		public ValuePropertyTrigger(string id, string name, string hint, string buttontext, bool visible, bool enabled, bool selected, string customizedControlType, ValuePropertyBase.ChangeEventHandler change)
		{
			ID = id;
			Init(name, hint, buttontext, visible, enabled, selected, customizedControlType, change);
		}

		public void Trigger()
		{
			OnChange("Trigger");
		}
	}
}
