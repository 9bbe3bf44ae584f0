using System;

namespace Braveren.AppFramework.Constants
{
    /// <summary>
    /// A command: what it is and what it does.
    /// </summary>
    public interface ICommand
    {
        /// <summary>
        /// The target context of the command.
        /// </summary>
        CommandContext TargetContext { get; }
        /// <summary>
        /// The operation context of the command.
        /// </summary>
        CommandContext OperationContext { get; }
        /// <summary>
        /// The command that cancels the effect of this command, if any.
        /// </summary>
        ICommand CancelSimulationCommand { get; }
        /// <summary>
        /// Whether the command reports progress while it runs.
        /// </summary>
        bool ProvidesProgress { get; }
        /// <summary>
        /// Whether the command is set up and ready to run.
        /// </summary>
        bool IsInitialized { get; }
        /// <summary>
        /// The name of the command.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The description of the command.
        /// </summary>
        string Description { get; }
        /// <summary>
        /// User defined data of the command.
        /// </summary>
        object UserData { get; }
        /// <summary>
        /// Whether the command is not a main command.
        /// </summary>
        bool SubCommand { get; }
        /// <summary>
        /// Whether the command affects the version of the document.
        /// </summary>
        bool ProtectDocumentVesion { get; }
        /// <summary>
        /// Whether the command needs its contexts locked.
        /// </summary>
        bool NeedsContextLock { get; }
        /// <summary>
        /// Whether the command is recorded.
        /// </summary>
        bool IsWindable { get; }
        /// <summary>
        /// Whether the command has been purged.
        /// </summary>
        bool IsPurged { get; }
        /// <summary>
        /// The unique id of the command.
        /// </summary>
        long UniqueId { get; }
        /// <summary>
        /// The unique name of the command.
        /// </summary>
        string UniqueName { get; }

        /// <summary>
        /// Reports the progress of the command while it runs.
        /// </summary>
        event EventHandler<CommandExecutionProgressedEventArgs> Progress;

        /// <summary>
        /// Whether the command can be run.
        /// </summary>
        bool CanDo();
        /// <summary>
        /// Runs the command.
        /// </summary>
        void Do();
        /// <summary>
        /// Undoes the effect of the command.
        /// </summary>
        bool Undo();
        /// <summary>
        /// Redoes the undone command.
        /// </summary>
        bool Redo();
        /// <summary>
        /// Whether the last run (Do/Redo/Undo) succeeded.
        /// </summary>
        bool QuerySuccess();
        /// <summary>
        /// The public interface type of the command.
        /// </summary>
        Type GetPublicType();
        /// <summary>
        /// The error produced while the command ran.
        /// </summary>
        ICommandError GetExecutionError();
        /// <summary>
        /// Calculates the checksum of the command.
        /// </summary>
        bool CalculateCRC(out uint crc);
    }
}
