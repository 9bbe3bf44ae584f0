using Braveren.AppFramework;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Parameter for dBValueConverter.
    /// </summary>
    public class dBValueConverterParam
    {
        /// <summary>
        /// Check whether the parameter is valid or not..
        /// </summary>
        /// <returns></returns>
        public bool Valid()
        {
            // This always reports valid, because there are no settings to check.
            return true;
        }
    }
}
