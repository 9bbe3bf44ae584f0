namespace Braveren.AppFramework
{
    /// <summary>
    /// This interface is for a public string translator interface
    /// </summary>
    public interface IStringTranslator:IPublicInterface
    {
        /// <summary>
        /// Translates a string, it will be searched in the localization system for a translation
        /// for the "s" string.
        /// </summary>
        /// <param name="s">the string that should be translated into local language.</param>
        /// <returns>Returns the localized and translated string.</returns>
        string Translate(string s);

        /// <summary>
        /// Translates a string, it will be searched in the localization system for a translation
        /// for the "s" string. This function begins the search for the translation with a prefixed
        /// string for the search
        /// </summary>
        /// <param name="s">the string that should be translated into local language.</param>
        /// <param name="SearchPrefix">The prefix of the string that should be used for the search.</param>
        /// <returns>Returns the localized and translated string.</returns>
        string Translate(string s, string SearchPrefix);
    }
}
