using Braveren.AppFramework;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Parameter for volume string converter.
    /// </summary>
    public class VolumeStringConverterParam
    {
        /// <summary>
        /// Check whether the parameter is valid or not.
        /// </summary>
        /// <returns></returns>
        public bool Valid()
        {
            // This always reports valid; MuteStr and Unit may be null.
            return true;
        }

        /// <summary>
        /// Get or set the string which is for describing
        /// the mute.
        /// </summary>
        public string MuteStr { set; get; }
        /// <summary>
        /// Get or set string's unit.
        /// </summary>
        public string Unit { set; get; }
    }
}
