using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// ValuePropertyBool is designed to be an interior properties of an ValuePropertyBag.
    /// A value of ValueOption is either true or false.
    /// </summary>
    [Serializable]
    public class ValuePropertyBool : ValueProperty<bool>
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ValuePropertyBool()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name">Name of the property.</param>
        /// <param name="hint">help tip of the property.</param>
        /// <param name="defaultValue">initial value of the property.</param>
        /// <param name="visible">to see whether it is visible.</param>
        /// <param name="enabled">to see whether it is enabled.</param>
        /// <param name="selected">to see whether it is selected.</param>
        /// <param name="customizedControlType">is for customized property control.</param>
        /// <param name="change">Notification method to aware the value has been changed by user.</param>
        public ValuePropertyBool( string name, string hint, bool defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change )
        {
            // Init receives the defaultValue and the change handler together.
            Init( name, hint, defaultValue, visible, enabled, selected, customizedControlType, change );
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">property ID</param>
        /// <param name="name">Name of the property.</param>
        /// <param name="hint">help tip of the property.</param>
        /// <param name="defaultValue">initial value of the property.</param>
        /// <param name="visible">to see whether it is visible.</param>
        /// <param name="enabled">to see whether it is enabled.</param>
        /// <param name="selected">to see whether it is selected.</param>
        /// <param name="customizedControlType">is for customized property control.</param>
        /// <param name="change">Notification method to aware the value has been changed by user.</param>
        public ValuePropertyBool( string id, string name, string hint, bool defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change )
        {
            ID = id;
            Init( name, hint, defaultValue, visible, enabled, selected, customizedControlType, change );
        }

        public ValuePropertyBool( string id, string name, string hint, bool defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change, string tooltip )
        {
            ID = id;
            Init( name, hint, defaultValue, visible, enabled, selected, customizedControlType, change, tooltip );
        }

        /// <summary>
        /// to see whether two values are the same.
        /// </summary>
        /// <param name="value1">first value</param>
        /// <param name="value2">second value</param>
        /// <returns>if same, return true, or return false.</returns>
        protected override bool Equal(bool value1, bool value2)
        {
            return value1 == value2;
        }

        /// <summary>
        /// convert text to property value.
        /// </summary>
        /// <param name="text">text</param>
        public override void TextToValue(string text)
        {
            try
            {
                // bool.Parse accepts "True" or "False" in any letter case, with surrounding spaces
                // allowed; any other text leaves the value unchanged.
                Value = bool.Parse(text);
            }
            catch
            {
            }
        }

        /// <summary>
        /// To see whether the property can collapse.
        /// used in property presenter.
        /// </summary>
        public bool CanCollapse
        {
            get
            {
                return _canCollapse;
            }
            set
            {
                if ( _canCollapse != value )
                {
                    _canCollapse = value;
                    // Raised through OnChange, unlike the bag's CanCollapse, which raises a
                    // property change instead.
                    OnChange("CanCollapse");
                }
            }
        }

        /// <summary>
        /// If the proessing is true, if we need display otherthing. checkbox
        /// </summary>
        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                if ( _displayText != value )
                {
                    _displayText = value;
                    OnPropertyChanged( "DisplayText" );
                }
            }
        }

        /// <summary>
        /// Fill the key(Resource name) of the path property, when the checkbox is expanded.
        /// </summary>
        public string PathResourceKey
        {
            get
            {
                return _PathResourceKey;
            }
            set
            {
                if ( _PathResourceKey != value )
                {
                    _PathResourceKey = value;
                    OnPropertyChanged( "PathResourceKey" );
                }
            }
        }

        /// <summary>
        /// This action will notify when this ActionKey clicked.
        /// </summary>
        public string ActionKey
        {
            get
            {
                return _ActionKey;
            }
            set
            {
                if ( _ActionKey != value )
                {
                    _ActionKey = value;
                    OnPropertyChanged( "ActionKey" );
                }
            }
        }

        /// <summary>
        /// Store if i can be collapse.take care that there is no underline(_) in front
        /// </summary>
        private bool _canCollapse = false;

        /// <summary>
        /// For displaying a extra text of this value. 
        /// </summary>
        private string _displayText = string.Empty;

        /// <summary>
        /// when user expand we need a path.
        /// the path Resource[PathResourceKey] can be found in App.XXX\Resources.
        /// </summary>
        private string _PathResourceKey = string.Empty;

        /// <summary>
        /// when path button clicked, we need a action to call.
        /// </summary>
        private string _ActionKey = string.Empty;
    }
}
