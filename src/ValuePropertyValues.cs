using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// TValuePropertyValues needs to be marked as serializable to be exported to Binary AAF.
    /// </summary>
    /// <typeparam name="T">Implements the value type of this valuePropertyObject.</typeparam>
    [Serializable]
    public struct ValuePropertyValues<T>
    {
        /// <value>Keeps the current value of the ValueProperty.</value>
        public T Value;

        /// <value>Keeps the default value of the ValueProperty.</value>
        public T Default;

        /// <value>Flags if value has changed.</value>
        public bool Changing;
    }
}
