namespace Braveren.AppFramework
{
    /// <summary>
    /// A property that takes presets without knowing their value type.
    /// </summary>
    public interface ICanAddPresets
    {
        /// <summary>
        /// Adds a preset whose value is boxed in the property's own value type.
        /// </summary>
        void AddPreset(string name, object value, bool isEditable);

        /// <summary>
        /// Adds a preset whose value is given as invariant text.
        /// </summary>
        void AddPreset(string name, string textValue, bool isEditable);

        /// <summary>
        /// Adds a custom preset that carries no value.
        /// </summary>
        void AddPreset(string name, bool isEditable);
    }
}
