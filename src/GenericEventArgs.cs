using System;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Generic class providing an event argument sub class which holds a generic value 
    /// within the EventArgs object.
    /// 
    /// Based on the FxCop suggestion "Event arg Classes should be sealed"
    /// The class has been unsealed to allow derived classes to wrap complex objects.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class GenericEventArgs<T> : EventArgs
    {
        /// <summary>
        /// Assigned only in the constructor, so the wrapped value cannot be swapped after the event
        /// is raised; a wrapped reference type can still change its own contents.
        /// </summary>
        private T mValue;
        /// <summary>
        /// Constructor that allows parameter value to be wrapped by the event arg object.
        /// </summary>
        /// <param name="val"></param>
        public GenericEventArgs(T val)
        {
            mValue = val;
        }

        /// <summary>
        /// Returns the wrapped value contained in the event args object.
        /// </summary>
        public T value
        {
            get { return mValue; }
        }    

    }
}
