using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Information about a command, passed to the command's clients.
    /// </summary>
    public interface ICommandInfo
    {
        /// <summary>
        /// The public interface type of the command, interpreted by the command's clients.
        /// </summary>
        Type CommandType { get; }
        /// <summary>
        /// Whether the command ran successfully.
        /// </summary>
        bool Success { get; }
        /// <summary>
        /// The unique id of the command.
        /// </summary>
        long CommandUniqueId { get; }
        /// <summary>
        /// Whether the command was only simulated.
        /// </summary>
        bool Simulate { get; }
        /// <summary>
        /// User defined data of the command.
        /// </summary>
        object UserData { get; }
        /// <summary>
        /// The mode the command runs in.
        /// </summary>
        CommandExecutionMode ExecutionMode { get; }
    }
}
