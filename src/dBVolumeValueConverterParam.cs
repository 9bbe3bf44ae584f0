using Braveren.AppFramework;

namespace Braveren.AppFramework
{
    /// <summary>
    /// db volume value converter parameter.
    /// </summary>
    public class dBVolumeValueConverterParam
    {
        /// <summary>
        /// Store the volume converter.
        /// </summary>
        private IVolumeConverter _conv;
        /// <summary>
        /// Constructor
        /// </summary>
        public dBVolumeValueConverterParam()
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
