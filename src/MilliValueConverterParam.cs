using Braveren.AppFramework;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Milli value converter parameter.
    /// </summary>
    public class MilliValueConverterParam
    {
        /// <summary>
        /// Check whether the parameter is valid or not.
        /// </summary>
        /// <returns></returns>
        public bool Valid()
        {
            // This always reports valid, because there are no settings to check.
            return true;
        }
    }
}
