using Braveren.AppFramework;
using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Parameter for linear converter.
    /// </summary>
    public class LinearValueConverterParam
    {
        /// <summary>
        /// Get or set minimum real value.
        /// </summary>
        public Double RealMin { get; set; }
        /// <summary>
        /// Get or set maximum real value.
        /// </summary>
        public Double RealMax { get; set; }
        /// <summary>
        /// Get or set center of real value.
        /// </summary>
        public Double RealCenter
        {
            get
            {
                // NaN means no center was given, so the midpoint of the real range is used
                // instead. For example, with RealMin 0 and RealMax 10 it returns 5.
                if ( !double.IsNaN( _RealCenter ) )  return _RealCenter;

                return ( RealMax - RealMin ) / 2 + RealMin;
            }
            set
            {
                // Setting NaN returns the property to the computed midpoint.
                _RealCenter = value;
            }
        }
        /// <summary>
        /// Get or set minimum real value mapped.
        /// </summary>
        public Double MapMin { get; set; }
        /// <summary>
        /// Get or set maximum mapped value. 
        /// </summary>
        public Double MapMax { get; set; }
        /// <summary>
        /// Check whether the parameter is valid or not.
        /// </summary>
        /// <returns></returns>
        public bool Valid()
        {
            // Both ranges must be strictly increasing; equal ends are invalid, so a mapping never
            // divides by a zero-width range. The center is not checked against the range.
            return RealMax > RealMin  && MapMax > MapMin;
        }
        /// <summary>
        /// store the center of real value.
        /// </summary>
        double _RealCenter = double.NaN;
    }
}
