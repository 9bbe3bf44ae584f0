using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// This interface is for the IVolumeConverter interface.
    /// It provides methods to convert between wavesample values or db-values. This is used
    /// as public interface between MC and audio pump through plugin.
    /// </summary>
    public interface IVolumeConverter:IPublicInterface
    {
        /// <summary>
        /// This method converts a value in samples into a decibel value.
        /// </summary>
        /// <param name="v">the value in samples</param>
        /// <returns>returns the value transformed in decibel</returns>
        double Convert(double v);

        /// <summary>
        /// This method converts a value in decibel back into a sample value.
        /// </summary>
        /// <param name="v">the value in decibel</param>
        /// <returns>returns the value transformed in samples</returns>
        double ConvertBack(double v);
    }
}
