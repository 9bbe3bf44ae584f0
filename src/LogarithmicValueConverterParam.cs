using Braveren.AppFramework;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Parameter for logarithmic converter.
    /// </summary>
    public class LogarithmicValueConverterParam
    {
        /// <summary>
        /// Get or set center point of control.
        /// </summary>
        public double Center { get; set; }
        /// <summary>
        /// Check whether the parameter is valid or not.
        /// </summary>
        /// <returns></returns>
        public bool Valid()
        {
            // This always reports valid; Center is not checked.
            return true;
        }
    }
}
