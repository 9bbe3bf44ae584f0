using System;
using System.Collections.Generic;

namespace Braveren.AppFramework.Constants
{
    /// <summary>
    /// The objects a command works on.
    /// </summary>
    /// <remarks>Serializable, so a command that keeps its contexts can be serialized with them.</remarks>
    [Serializable]
    public class CommandContext
    {
        private List<object> _objects;

        /// <summary>
        /// Creates a context holding the given objects.
        /// </summary>
        public CommandContext(params object[] objects)
        {
            _objects = new List<object>(objects);
        }

        /// <summary>
        /// Whether the context holds no objects.
        /// </summary>
        public bool IsEmpty
        {
            get { return _objects.Count == 0; }
        }
    }
}
