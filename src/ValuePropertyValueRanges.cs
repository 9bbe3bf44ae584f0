using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// TValuePropertyValueRanges needs to be marked as serializable to be exported to Binary AAF.
    /// </summary>
    /// <typeparam name="T">Implements the value type of this valuePropertyObject.</typeparam>
    [Serializable]
    public struct ValuePropertyValueRanges<T>
    {
        /// <value>keeps the maximum value of the ValueProperty.</value>
        public T MaxRange;

        /// <value>keeps the minimum value of the ValueProperty.</value>
        public T MinRange;

        /// <value>keeps the devisions of the ValueProperty.</value>
        public T Devisions;
    }
}
