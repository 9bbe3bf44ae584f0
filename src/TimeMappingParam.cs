namespace Braveren.AppFramework
{
    /// <summary>
    /// Time mapping converter patameter.
    /// </summary>
    public class TimeMappingParam
    {
        /// <summary>
        /// Check whether the parameter is valid or not.
        /// </summary>
        /// <returns></returns>
        public bool Valid()
        {
            // This always reports valid; Min, Max and Center are not checked against each other.
            return true;
        }
        /// <summary>
        /// Get or set minimum value.
        /// </summary>
        public double Min
        {
            get;
            set;
        }
        /// <summary>
        /// Get or set maximum value.
        /// </summary>
        public double Max
        {
            get;
            set;
        }
        /// <summary>
        /// Get or set center value.
        /// </summary>
        public double Center
        {
            get;
            set;
        }
        /// <summary>
        /// Get or set convert center value.
        /// </summary>
        public double ConvertCenter
        {
            get;
            set;
        }

        /// <summary>
        /// Get or set for adjusting value selected.
        /// </summary>
        public double Coefficient
        {
            get;
            set;
        }
    }
}
