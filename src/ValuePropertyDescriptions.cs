using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// ValuePropertyDescriptions is a simple struct which will be used in that case
    /// when using valuePropertyObjects as ValuePropertyBags, in derived classes it is described how to handle
    /// description objects.
    /// Implementation needs to be marked as serializable to be exported to Binary AAF.
    /// </summary>
    [Serializable]
    public struct ValuePropertyDescriptions
    {
        /// <value>Keeps the identification string of the ValueProperty.</value>
        public string ID;

        /// <value>Keeps the name of the ValueProperty.</value>
        public string Name;

        /// <value>Keeps the caption of the hint of the ValueProperty.</value>
        public string HintCaption;

        /// <value>Keeps the hint of the ValueProperty.</value>
        public string Hint;

        /// <value>Keeps the customized control type of the ValueProperty.</value>
        public string CustomizedControlType;

        /// <value>Keeps the unit of the ValueProperty.</value>
        public string Unit;

        /// <value>Keeps the tooltip of the ValueProperty.</value>
        public string Tooltip;

        /// <value>Keeps the initial delay of the tooltip.</value>
        public int? TooltipInitDelay;

        /// <value>Flags if the ValueProperty is visible.</value>
        public bool Visible;

        /// <value>Flags if the ValueProperty is enabled.</value>
        public bool Enabled;

        /// <value>Flags if the ValueProperty is selected.</value>
        public bool Selected;

        /// <value>Flags if the ValueProperty is active.</value>
        public bool IsActive;

        /// <value>Keeps the pointer of the parent object</value>
        public ValuePropertyBase Parent;

        /// <value>Flags if the ValueProperty is a header section.</value>
        [NonSerialized]
        public bool IsHeaderSection;
    }
}
