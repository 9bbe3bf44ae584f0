/*
 * Holds a typed value with a default, passing each changing assignment through an overridable
 * range step and tracking whether the value equals the default. The Value and Default setters
 * raise OnChange, which notifies listeners and parents as set up in ValuePropertyBase, and then
 * recompute the IsDefault flag. Subclasses supply equality through Equal and may adjust values
 * through GetRangedValue and GetDisplayValue.
 */
using System;

namespace Braveren.AppFramework
{
    [Serializable]
    public abstract class ValueProperty<TValue> : ValuePropertyBase, IValuePropertyValue<TValue>
	{
		/// <summary>
		/// Holds both Default and Value, and Assign replaces it as a whole from another property.
		/// </summary>
		private ValuePropertyValues<TValue> _Value;

		#region Value
		public TValue Default
		{
			get { return _Value.Default; }
			set
			{
				// Default is ranged too, so a default outside the range is stored already
				// adjusted.
				TValue newValue = GetRangedValue(value);
				if (!Equal(newValue, _Value.Default))
				{
					_Value.Default = newValue;
					OnChange("Default");
					CheckIsDefault();
				}
			}
		}
		private bool _bIsDefault = true;
		public TValue Value
		{
			get { return _Value.Value; }
			set
			{
				if (!Equal(_Value.Value, value))
				{
					TValue newValue = GetRangedValue(value);
					// The value is stored when the ranged value differs from the current one or
					// when ranging altered what the caller asked for. Otherwise only
					// PropertyChanged fires, so a bound control rereads the stored value while
					// ChangeEvent handlers and parents are not told.
					if (!Equal(newValue, _Value.Value) || !Equal(newValue, GetDisplayValue(value)))
					{
						_Value.Value = newValue;
						OnChange("Value");
						CheckIsDefault();
					}
					else
					{
						OnPropertyChanged("Value");
					}
				}
			}
		}

		protected abstract bool Equal(TValue value1, TValue value2);

		public override bool IsDefault
		{
			get
			{
				return _bIsDefault;
			}
		}

		/// <summary>
		/// If either side is null the flag is left untouched. The comparison uses the type's Equal.
		/// </summary>
		private void CheckIsDefault()
		{
			if (_Value.Value == null || _Value.Default == null)
			{
				return;
			}

			bool bIsDefault = Equal(_Value.Value, _Value.Default);
			if (_bIsDefault != bIsDefault)
			{
				_bIsDefault = bIsDefault;
				OnPropertyChanged("IsDefault");
			}
		}
		#endregion

		public override string ValueToText()
		{
			// Throws NullReferenceException when Value is null.
			return Value.ToString();
		}

		public override void Assign(ValuePropertyBase fromValueProperty)
		{
			// Throws InvalidCastException when the source is not a ValueProperty of the same
			// TValue. It notifies even when the copied value equals the old one.
			ValueProperty<TValue> fromTypedValueProperty = (ValueProperty<TValue>)fromValueProperty;
			_Value = fromTypedValueProperty._Value;
			OnChange("Value");
			CheckIsDefault();
		}

		protected ValueProperty() { }
		public void Init(string name, string hint, TValue defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
		{
			// Default is set before Value so that CheckIsDefault compares against the new default.
			// The handler passed in is attached only after both, so it does not see these first
			// changes.
			Default = defaultValue;
			Value = defaultValue;
			Init(name, hint, visible, enabled, selected, customizedControlType, change);
		}

		public void Init(string name, string hint, TValue defaultValue, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ChangeEventHandler change)
		{
			UpDateOnEveryKey = updateOnEveryKey;
			Init(name, hint, defaultValue, visible, enabled, selected, customizedControlType, change);
		}

		public void Init(string name, string hint, TValue defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change, string tooltip)
		{
			Default = defaultValue;
			Value = defaultValue;
			Init(name, hint, visible, enabled, selected, customizedControlType, change, tooltip);
		}

		#region Operator
		protected virtual TValue GetRangedValue(TValue value)
		{
			return value;
		}

		protected virtual TValue GetDisplayValue(TValue value)
		{
			return value;
		}

		#endregion

		#region Operator
		public override bool Equals(object other)
		{
			if (other == null)
			{
				return false;
			}
			else if (this == other)
			{
				return true;
			}
			else if (GetType() != other.GetType())
			{
				return false;
			}
			else
			{
				ValueProperty<TValue> otherProperty = other as ValueProperty<TValue>;
				// Two properties match when runtime type, Name, ID and Value agree, and Default is
				// ignored.
				return Name == otherProperty.Name && ID == otherProperty.ID && Equal(Value, otherProperty.Value);
			}
		}

		#endregion

		#region UndoRedo
		public override void ResetValueToDefault()
		{
			// Goes through the Value setter, so a reset raises the same notifications and
			// recomputes IsDefault.
			Value = Default;
		}
		#endregion
	}
}
