using Braveren.AppFramework;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Parameter for volume value converter
    /// </summary>
    public class VolumeValueConverterParam
    {
        /// <summary>
        /// Store the volume converter.
        /// </summary>
        private IVolumeConverter _conv;
        /// <summary>
        /// Constructor
        /// </summary>
        public VolumeValueConverterParam()
        {
            // The converter is looked up once, when the parameter is built; if none is available
            // yet, this stays null and Valid reports false.
            _conv = PublicInterface.Get<IVolumeConverter>();
        }

        /// <summary>
        /// Get volume converter.
        /// </summary>
        public IVolumeConverter IConv
        {
            get
            {
                return _conv;
            }
        }

        /// <summary>
        /// Check whether the converter is valid.
        /// </summary>
        /// <returns>If converter not empty, return true. else return false</returns>
        public bool Valid()
        {
            // Callers should check this before they use IConv.
            return _conv != null;
        }
    }
}
