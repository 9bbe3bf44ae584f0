/*
 * Base for bindable settings that keeps descriptive state such as name, hint, unit, visibility,
 * enabled and selection in one description field and reports changes in two ways. OnChange invokes
 * the ChangeEvent handlers, forwards the same sender and name up the Parent chain, then raises
 * PropertyChanged, while some UI-only flags raise PropertyChanged alone. DoOperator forwards
 * operator requests up the same chain. Init overloads set the descriptive fields and attach a
 * change handler, and typed subclasses override Assign, ResetValueToDefault, IsDefault and the
 * text conversions.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;


namespace Braveren.AppFramework
{
	[Serializable]
	public abstract class ValuePropertyBase : IValuePropertyBase, INotifyPropertyChanged
	{
		/// <summary>
		/// Its members are assigned without constructing it first, so it is a value type. Name, ID,
		/// Tooltip and Parent all live here.
		/// </summary>
		private ValuePropertyDescriptions _Description;

		public bool ResetButtonVis;

		#region Construction
		public ValuePropertyBase()
		{
			// Each instance starts with a unique generated name, which also serves as ID and
			// tooltip until Init or a setter replaces them.
			_Description.Name = "ValueProperty " + IDGenerator.GetNewID();
			_Description.Enabled = true;
			_Description.Visible = true;
			_Description.IsActive = true;
			_Description.Selected = false;
			_Description.Hint = "";
			_Description.Unit = "";
			_Description.IsHeaderSection = false;
			_Description.Tooltip = _Description.Name;
			_Description.Parent = null;
			this._ChangeEvent = null;
			this._DoOperatorEvent = null;
		}
		#endregion

		#region NotifyPropertyChangedAndChangeEvent

		#region DelegateAndEvent
		public void Notify(string propertyName)
		{
			OnPropertyChanged(propertyName);
		}

		public void NotifyChanged(string propertyName)
		{
			OnChange(propertyName);
		}

		/// <summary>
		/// Handlers receive the property where the change started, even when they are invoked on a
		/// parent.
		/// </summary>
		public delegate void ChangeEventHandler(ValuePropertyBase sender, string propertyName);
		[field: NonSerialized]
		private ChangeEventHandler _ChangeEvent;

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		public delegate void DoOperatorEventHandler(ValuePropertyBase sender, string operatorName, object operatorParameter);
		[field: NonSerialized]
		private DoOperatorEventHandler _DoOperatorEvent;
		#endregion

		/// <summary>
		/// Local handlers run before the request is forwarded to Parent, which repeats the same
		/// steps, so each ancestor's handlers see the original sender.
		/// </summary>
		protected virtual void DoOperator(ValuePropertyBase sender, string operatorName, object operatorParameter)
		{
			if (_DoOperatorEvent != null)
			{
				_DoOperatorEvent(sender, operatorName, operatorParameter);
			}

			if (Parent != null)
			{
				Parent.DoOperator(sender, operatorName, operatorParameter);
			}
		}
		
		/// <summary>
		/// For a child change the parent raises PropertyChanged on itself with the child's property
		/// name, so bindings on the parent see, for example, "Value" even if the parent's own value
		/// did not change.
		/// </summary>
		protected virtual void OnChange(ValuePropertyBase sender, string propertyName)
		{
			if (_ChangeEvent != null)
			{
				_ChangeEvent(sender, propertyName);
			}
			if (Parent != null)
			{
				Parent.OnChange(sender, propertyName);
			}

			OnPropertyChanged(propertyName);
		}

		protected virtual void OnChange(string propertyName)
		{
			OnChange(this, propertyName);
		}

		string _margin = string.Empty;
		public virtual string Margin
		{
			get { return _margin; }
			set
			{
				if (_margin != value)
				{
					_margin = value;
					OnChange("Margin");
				}
			}
		}
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		bool _hasUpDownButton;
		/// <summary>
		/// Raises only PropertyChanged, so ChangeEvent handlers and parents are not told.
		/// </summary>
		public bool HasUpDownButton
		{
			get { return _hasUpDownButton; }
			set
			{
				if (_hasUpDownButton != value)
				{
					_hasUpDownButton = value;
					OnPropertyChanged("HasUpDownButton");
				}
			}
		}

		/// <summary>
		/// Non-serialized fields skip their initializers on binary deserialization, so
		/// OnDeserializing sets this back to true.
		/// </summary>
		[NonSerialized]
		bool _NameVisible = true;

		[OnDeserializing]
		private void OnDeserializing(StreamingContext context)
		{
			_NameVisible = true;
		}
		#endregion

		/// <summary>
		/// Null handlers are ignored on add and remove, so Init can pass a null change handler.
		/// </summary>
		public event ChangeEventHandler ChangeEvent
		{
			add
			{
				if (value != null)
				{
					_ChangeEvent += value;
				}
			}

			remove
			{
				if (value != null)
				{
					_ChangeEvent -= value;
				}
			}
		}

		public event DoOperatorEventHandler DoOperatorEvent
		{
			add
			{
				if (value != null)
				{
					_DoOperatorEvent += value;
				}
			}

			remove
			{
				if (value != null)
				{
					_DoOperatorEvent -= value;
				}
			}
		}

		bool _updateOnEveryKey;
		public bool UpDateOnEveryKey
		{
			get { return _updateOnEveryKey; }
			// Unlike most setters here, this one notifies even when the value is unchanged.
			set
			{
				_updateOnEveryKey = value;
				OnChange("UpDateOnEveryKey");
			}
		}

		public string ID
		{
			get
			{
				// An unset or empty ID falls back to Name, so renaming a property without an
				// explicit ID also changes its ID and what Equals compares.
				if (string.IsNullOrEmpty(_Description.ID))
				{
					return _Description.Name;
				}
				return _Description.ID;
			}
			protected set { _Description.ID = value; }
		}

		public string Name
		{
			get { return _Description.Name; }
			// Name, Tooltip, TooltipInitDelay and CustomizedControlType change without raising
			// ChangeEvent or PropertyChanged.
			set
			{
				if (this._Description.Name != value)
				{
					_Description.Name = value;
				}
			}
		}

		public string Tooltip
		{
			get { return _Description.Tooltip; }
			set
			{
				if (_Description.Tooltip != value)
				{
					_Description.Tooltip = value;
				}
			}
		}

		public int? TooltipInitDelay
		{
			get { return _Description.TooltipInitDelay; }
			set
			{
				if (_Description.TooltipInitDelay != value)
				{
					_Description.TooltipInitDelay = value;
				}
			}
		}

		/// <summary>
		/// Not serialized and without an initializer, so it reads false after deserialization.
		/// </summary>
		[NonSerialized]
		bool _isHeaderSection;
		public bool IsHeaderSection
		{
			get { return _isHeaderSection; }
			set
			{
				if (_isHeaderSection != value)
				{
					_isHeaderSection = value;
					OnChange("IsHeaderSection");
				}
			}
		}

		public bool NameVisible
		{
			get { return _NameVisible; }
			set
			{
				if (_NameVisible != value)
				{
					_NameVisible = value;
					OnChange("NameVisible");
				}
			}
		}

		public bool IsActive
		{
			get { return _Description.IsActive; }
			set
			{
				if (_Description.IsActive != value)
				{
					_Description.IsActive = value;
					OnChange("IsActive");
				}
			}
		}

		/// <summary>
		/// The setter stores the value without any notification.
		/// </summary>
		bool _isSetVisibleByDefaultCondition = true;
		public bool IsSetVisibleByDefaultCondition
		{
			get
			{
				return _isSetVisibleByDefaultCondition;
			}
			set
			{
				if (_isSetVisibleByDefaultCondition != value)
				{
					_isSetVisibleByDefaultCondition = value;
				}
			}
		}

		/// <summary>
		/// Also excluded from serialization and false again after loading.
		/// </summary>
		[NonSerialized]
		bool _changing;
		public bool Changing
		{
			get { return _changing; }
			set
			{
				if (_changing != value)
				{
					_changing = value;
					OnChange("Changing");
				}
			}
		}

		public string CustomizedControlType
		{
			get { return _Description.CustomizedControlType; }
			set
			{
				if (_Description.CustomizedControlType != value)
				{
					_Description.CustomizedControlType = value;
				}
			}
		}

		public string HintCaption
		{
			get { return _Description.HintCaption; }
			set
			{
				if (_Description.HintCaption != value)
				{
					_Description.HintCaption = value;
					OnChange("HintCaption");
				}
			}
		}

		public string Hint
		{
			get { return _Description.Hint; }
			set
			{
				if (_Description.Hint != value )
				{
					_Description.Hint = value ;
					OnChange("Hint");
				}
			}
		}

		public string Unit
		{
			get { return _Description.Unit; }
			set
			{
				if (_Description.Unit != value )
				{
					_Description.Unit = value ;
					OnChange("Unit");
				}
			}
		}

		public bool Visible
		{
			get { return _Description.Visible; }
			set
			{
				if (_Description.Visible != value)
				{
					_Description.Visible = value;
					OnChange("Visible");
				}
			}
		}

		public bool Enabled
		{
			get { return _Description.Enabled; }
			set
			{
				if (_Description.Enabled != value)
				{
					_Description.Enabled = value;
					OnChange("Enabled");
				}
			}
		}

		public bool Selected
		{
			get { return _Description.Selected; }
			set
			{
				if (_Description.Selected != value )
				{
					_Description.Selected = value;
					OnChange("Selected");
				}
			}
		}

		bool _isForceGranularity;
		public bool IsForceGranularity
		{
			get { return _isForceGranularity; }
			set
			{
				if (_isForceGranularity != value)
				{
					_isForceGranularity = value;
				}
			}
		}

		#region Init
		/// <summary>
		/// Sets Tooltip to the name, while the overload taking a tooltip string uses that string
		/// instead. Each setter raises its own notification before the change handler is attached,
		/// so that handler sees none of them.
		/// </summary>
		public void Init(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change)
		{
			Name = name;
			Hint = hint;
			Visible = visible;
			Enabled = enabled;
			Selected = selected;
			CustomizedControlType = customizedControlType;
			ChangeEvent += change;
			Tooltip = name;
		}

		/// <summary>
		/// UpDateOnEveryKey is set first and raises OnChange before the handler passed here is
		/// attached.
		/// </summary>
		public void Init(string name, string hint, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ChangeEventHandler change)
		{
			UpDateOnEveryKey = updateOnEveryKey;
			Init(name, hint, visible, enabled, selected, customizedControlType, change);
		}

		public void Init(string name, string hint, bool visible, bool enabled, bool selected, bool updateOnEveryKey, string customizedControlType, ChangeEventHandler change, string tooltip)
		{
			UpDateOnEveryKey = updateOnEveryKey;
			Init(name, hint, visible, enabled, selected, customizedControlType, change, tooltip);
		}

		public void Init(string name, string hint, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change, string tooltip)
		{
			Name = name;
			Hint = hint;
			Visible = visible;
			Enabled = enabled;
			Selected = selected;
			CustomizedControlType = customizedControlType;
			ChangeEvent += change;
			Tooltip = tooltip;
		}
		#endregion

		/// <summary>
		/// Overridable defaults for properties with no typed value: Assign and ResetValueToDefault
		/// do nothing, IsDefault is false, ValueToText is empty and GetMinRange returns zero.
		/// </summary>
		public virtual void Assign(ValuePropertyBase fromValueProperty)
		{
		}

		public virtual void ResetValueToDefault()
		{
		}

		public virtual bool IsDefault
		{
			get { return false; }
		}

		public virtual string ValueToText()
		{
			return "";
		}

		public virtual void TextToValue(string text)
		{
		}

		public virtual bool CheckIsClicked()
		{
			return false;
		}

		public virtual double GetMinRange()
		{
			return 0;
		}
		public virtual void SetMinRange(double value)
		{

		}

		/// <summary>
		/// Returns true only when CustomizedControlType names a type that Type.GetType can resolve.
		/// Null is checked first because Type.GetType throws on a null name.
		/// </summary>
		public bool IsCustomizedControlAvaiable()
		{
			if (_Description.CustomizedControlType == null)
			{
				return false;
			}
			return Type.GetType(_Description.CustomizedControlType) != null;
		}

		private bool _isReplaceProperty;
		private bool _isModifyProperty;

		/// <summary>
		/// Parents must not form a cycle, since OnChange and DoOperator call each parent in turn.
		/// </summary>
		public ValuePropertyBase Parent
		{
			get { return _Description.Parent; }
			set { _Description.Parent = value; }
		}

		private int _LockID = int.MinValue;
		public int LockID
		{
			get { return _LockID; }
			set { _LockID = value; }
		}

		private bool _DefalutLock;
		public bool DefalutLock
		{
			get
			{
				return this._DefalutLock;
			}
			set
			{
				_DefalutLock = value;
			}
		}

		/// <summary>
		/// Internal, so code in this assembly sets the locking object while other code only reads
		/// it through PropertyLocking.
		/// </summary>
		internal IPropertyLocking _PropertyLocking;
		public IPropertyLocking PropertyLocking
		{
			get
			{
				return this._PropertyLocking;
			}
		}

		bool _isKeyframeExpand = false;
		/// <summary>
		/// Like HasUpDownButton, this notifies bindings only.
		/// </summary>
		public bool IsKeyframeExpand
		{
			get { return _isKeyframeExpand; }
			set
			{
				if (_isKeyframeExpand != value)
				{
					_isKeyframeExpand = value;
					OnPropertyChanged("IsKeyframeExpand");
				}
			}
		}

		bool _isModifyButtonVis = true;
		/// <summary>
		/// Enabled exactly when the property is not in modify mode, and IsModifyProperty raises the
		/// notice for it.
		/// </summary>
		public bool IsModifyButtonEnable
		{
			get
			{
				if (_isModifyProperty)
					return false;
				else
					return true;
			}
		}

		public bool IsModifyButtonVis
		{
			get { return _isModifyButtonVis; }
			set
			{
				if (_isModifyButtonVis != value)
				{
					_isModifyButtonVis = value;
					OnChange("IsModifyButtonVis");
				}
			}
		}

		/// <summary>
		/// IsReplaceProperty and IsModifyProperty are exclusive. Setting one true clears the other
		/// directly without a change notice for the cleared flag, though both button-enable notices
		/// are raised. Setting either false leaves the other alone.
		/// </summary>
		public bool IsReplaceProperty
		{
			get { return _isReplaceProperty; }
			set
			{

				if (_isReplaceProperty != value)
				{
					if (value == true)
					{
						if (_isModifyProperty == true)
							_isModifyProperty = false;
					}

					_isReplaceProperty = value;
					OnChange("IsReplaceProperty");
					OnPropertyChanged("IsReplaceButtonEnable");
					OnPropertyChanged("IsModifyButtonEnable");
				}
			}
		}

		public bool IsModifyProperty
		{
			get { return _isModifyProperty; }
			set
			{
				if (_isModifyProperty != value)
				{
					if (value == true)
					{
						if (_isReplaceProperty == true)
							_isReplaceProperty = false;
					}

					_isModifyProperty = value;
					OnChange("IsModifyProperty");
					OnPropertyChanged("IsModifyButtonEnable");
					OnPropertyChanged("IsReplaceButtonEnable");
				}
			}
		}

		/// <summary>
		/// Mirrors IsModifyButtonEnable for replace mode.
		/// </summary>
		public bool IsReplaceButtonEnable
		{
			get
			{
				if (_isReplaceProperty)
					return false;
				else
					return true;
			}
		}

		bool _isReplaceButtonVis = true;
		/// <summary>
		/// Visibility flags notify through OnChange, unlike the enable flags, which are computed
		/// from the mode flags.
		/// </summary>
		public bool IsReplaceButtonVis
		{
			get { return _isReplaceButtonVis; }
			set
			{
				if (_isReplaceButtonVis != value)
				{
					_isReplaceButtonVis = value;
					OnChange("IsReplaceButtonVis");
				}
			}
		}
	}
}
