using System;
using System.Collections.Generic;

namespace Braveren.AppFramework.Constants
{
    /// <summary>
    /// A command with what is needed to run it.
    /// </summary>
    public interface ICommandControl : ICommand
    {
        /// <summary>
        /// Whether the command is only simulated.
        /// </summary>
        bool Simulate { get; set; }
        /// <summary>
        /// The mode the command runs in.
        /// </summary>
        CommandExecutionMode ExecutionMode { get; set; }
        /// <summary>
        /// The time the command was triggered.
        /// </summary>
        double TriggerTime { get; set; }
        /// <summary>
        /// The information about the command, for its clients.
        /// </summary>
        CommandInfo CustomCommandInfo { get; }

        /// <summary>
        /// Called before the command runs (Do/Redo).
        /// </summary>
        void Prologue();
        /// <summary>
        /// Called after the command runs.
        /// </summary>
        void Epilogue();
        /// <summary>
        /// Attaches a serializable value to the command.
        /// </summary>
        bool SetAttachment<T>(T property);
        /// <summary>
        /// The values attached to the command.
        /// </summary>
        Dictionary<Type, object> GetAttachments();
    }
}
