using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Binary values of command execution mode.
    /// </summary>
    [Flags]
    public enum CommandExecutionMode
    {
        /// <summary>
        /// The command is done for the first time.
        /// </summary>
        Do = 0x1,
        /// <summary>
        /// The command is undone.
        /// </summary>
        Undo = 0x2,
        /// <summary>
        /// The command is redone.
        /// </summary>
        Redo = 0x4
    }
}
