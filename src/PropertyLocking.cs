using System;
using System.Collections.Generic;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Ties together the numeric properties of a bag that share a LockID. While locked, a change of
    /// one member's value scales the others so the ratios between them stay as last read.
    /// </summary>
    [Serializable]
    public class PropertyLocking : IPropertyLocking
    {
        private List<ValuePropertyBase> _members = new List<ValuePropertyBase>();

        /// <summary>
        /// The members' values when the ratios were last read; they stay fixed while the members
        /// follow, so clamping or rounding of one follower does not drift the ratios.
        /// </summary>
        private double[] _ratioValues;

        private bool _isLocked;

        /// <summary>
        /// Set while the lock itself moves the followers, so their changes are not followed again.
        /// </summary>
        [NonSerialized]
        private bool _updating;

        private PropertyLocking()
        {
        }

        /// <summary>
        /// Builds the lock of the bag's direct int and double properties with this LockID, or
        /// returns null when fewer than two are found.
        /// </summary>
        public static PropertyLocking CreatePropertyLocking(ValuePropertyBag bag, int lockId)
        {
            PropertyLocking pl = new PropertyLocking();
            foreach (ValuePropertyBase prop in bag.ValuePropertyList)
            {
                if (prop.LockID == lockId && (prop is ValueProperty<int> || prop is ValueProperty<double>))
                {
                    pl._members.Add(prop);
                    // The lock starts engaged when any member asks for it.
                    pl._isLocked |= prop.DefalutLock;
                }
            }

            if (pl._members.Count < 2)
            {
                return null;
            }

            pl.UpdateLock(false);
            return pl;
        }

        public bool IsLocked
        {
            get { return _isLocked; }
            set
            {
                if (_isLocked != value)
                {
                    _isLocked = value;
                    UpdateLock(true);
                }
            }
        }

        /// <summary>
        /// Re-applies the lock state: each member is hooked again (handlers do not survive
        /// serialization) and points at this lock, and an engaged lock re-reads its ratios. With
        /// notify the members tell their bindings that PropertyLocking changed.
        /// </summary>
        public void UpdateLock(bool notify)
        {
            foreach (ValuePropertyBase member in _members)
            {
                member.ChangeEvent -= OnMemberChange;
                member.ChangeEvent += OnMemberChange;
                member._PropertyLocking = this;
                if (notify)
                {
                    member.Notify("PropertyLocking");
                }
            }

            if (_isLocked)
            {
                UpdateRatio();
            }
        }

        /// <summary>
        /// Takes the members' current values as the ratios to keep.
        /// </summary>
        public void UpdateRatio()
        {
            _ratioValues = new double[_members.Count];
            for (int i = 0; i < _members.Count; i++)
            {
                _ratioValues[i] = GetValue(_members[i]);
            }
        }

        private void OnMemberChange(ValuePropertyBase sender, string propertyName)
        {
            if (!_isLocked || _updating || propertyName != "Value")
            {
                return;
            }

            int index = _members.IndexOf(sender);
            if (_ratioValues[index] == 0.0)
            {
                // No ratio can be scaled from zero, so the new values become the ratios.
                UpdateRatio();
                return;
            }

            double factor = GetValue(sender) / _ratioValues[index];
            _updating = true;
            try
            {
                for (int i = 0; i < _members.Count; i++)
                {
                    if (i != index)
                    {
                        SetValue(_members[i], _ratioValues[i] * factor);
                    }
                }
            }
            finally
            {
                _updating = false;
            }
        }

        private static double GetValue(ValuePropertyBase prop)
        {
            ValueProperty<int> intProp = prop as ValueProperty<int>;
            if (intProp != null)
            {
                return intProp.Value;
            }
            return ((ValueProperty<double>)prop).Value;
        }

        private static void SetValue(ValuePropertyBase prop, double value)
        {
            ValueProperty<int> intProp = prop as ValueProperty<int>;
            if (intProp != null)
            {
                intProp.Value = (int)Math.Round(value);
            }
            else
            {
                ((ValueProperty<double>)prop).Value = value;
            }
        }
    }
}
