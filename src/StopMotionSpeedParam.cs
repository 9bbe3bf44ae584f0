namespace Braveren.AppFramework
{
    /// <summary>
    /// Stop motion speed converter parameter.
    /// </summary>
    public class StopMotionSpeedParam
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
