/*
 * Abstract base for commands: subclasses supply the contexts, name, description, user data, Do,
 * QuerySuccess and GetPublicType, and may override the virtual hooks whose defaults are no undo or
 * redo, CanDo true, no CRC and no-op Prologue and Epilogue. The base keeps the per-command state:
 * a process-wide unique id, the simulate flag, the execution mode, the trigger time, the last
 * execution error and a type-keyed dictionary of attachments. CustomCommandInfo folds these
 * together with the subclass's answers into a CommandInfo snapshot, and NeedsContextLock is
 * derived from the two abstract contexts.
 */
using System;
using System.Collections.Generic;

using Braveren.AppFramework.Constants;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 命令实现的定义
    /// </summary>
    /// <remarks>除非特殊需要，该类是实现命令的最推荐做法。实现命令最简便的思路是实现一个类，继承自CCommand，并在
    /// 其中实现CanDo(…)以及抽象方法Do()。</remarks>
    [Serializable]
    public abstract class CCommand : ICommandControl
    {
        /// <summary>
        /// Marked NonSerialized, so a deserialized command has a null error until SetExecutionError
        /// is called again.
        /// </summary>
        [NonSerialized]
        private ICommandError _executionError;
        private bool _simulate = false;
        /// <summary>
        /// Static, so a single counter is shared by every CCommand subclass in the process.
        /// </summary>
        private static long _uniqueIdCounter;
        /// <summary>
        /// Keyed by the type argument given to SetAttachment, so a command holds at most one
        /// attachment per type and a later call with the same type replaces it.
        /// </summary>
        private Dictionary<Type, object> _properties = new Dictionary<Type, object>();
        private CommandExecutionMode _executionMode = CommandExecutionMode.Do;
        /// <summary>
        /// The initializer runs once per construction, and Interlocked.Increment keeps ids distinct
        /// even when commands are built on several threads; the first command built gets 1.
        /// </summary>
        private long _uniqueId = System.Threading.Interlocked.Increment(ref _uniqueIdCounter);

        public double _TriggerTime;

        /// <summary>
        /// 命令操作的目标上下文（类型）
        /// </summary>
        public abstract CommandContext TargetContext { get; }
        /// <summary>
        /// 命令操作的可用上下文（类型）
        /// </summary>
        public abstract CommandContext OperationContext { get; }


        /// <summary>
        /// 能够撤消该命令作用的命令实例（如果适用）
        /// </summary>
        public abstract ICommand CancelSimulationCommand { get; }
        /// <summary>
        /// 命令执行的过程是否提供进度信息
        /// </summary>
        /// <seealso cref="Progress"/>
        public abstract bool ProvidesProgress { get; }
        /// <summary>
        /// 命令对象是否已经初始化
        /// </summary>
        /// <remarks>尽管命令对象可能按照期望构造完成，但在执行之前（Do），命令的某些状态可能需要查询完成后才能设置完成。
        /// IsInitialized属性用于指示命令已经完成了执行前的设置操作，处以可以被执行的状态。</remarks>
        public abstract bool IsInitialized { get; }
        /// <summary>
        /// 命令名称
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// 命令描述
        /// </summary>
       public abstract string Description { get; }

        /// <summary>
        /// 命令执行。
        /// </summary>
        public abstract void Do();

        /// <summary>
        /// 用户自定义参数（如果适用）
        /// </summary>
        public abstract object UserData { get; }

        /// <summary>
        /// 指示该命令是否为非主干命令
        /// </summary>
        public abstract bool SubCommand { get; }
        /// <summary>
        /// 指示该命令是否影响文档（历史文件）的版本号
        /// </summary>
        public abstract bool ProtectDocumentVesion { get; }
        /// <summary>
        /// 最近一次执行命令（Do/Redo/Undo）的成功与否。
        /// </summary>
        public abstract bool QuerySuccess();

        /// <summary>
        /// 命令支持的接口类型，用于构造命令信息。
        /// </summary>
        public abstract Type GetPublicType();

        /// <summary>
        /// 命令是否需要上下文同步
        /// </summary>
        public virtual bool NeedsContextLock
        {
            get
            {
                // Each abstract getter is read once and reused, so a subclass that builds its
                // contexts on demand is not called twice.
                CommandContext commandOperationContext = this.OperationContext;
                CommandContext commandTargetContext = this.TargetContext;

                if (null == commandOperationContext && null == commandTargetContext)
                    return false;

                // A lock is needed when at least one context exists and is not empty; for example,
                // a null operation context with an empty target context gives false.
                return (null != commandOperationContext && !commandOperationContext.IsEmpty) || (null != commandTargetContext && !commandTargetContext.IsEmpty);
            }
        }

        /// <summary>
        /// 命令执行过程中进度报告事件
        /// </summary>
        /// <seealso cref="ProvidesProgress"/>
        [field: NonSerialized]
        public event EventHandler<CommandExecutionProgressedEventArgs> Progress;

        /// <summary>
        /// 进度报告事件处理
        /// </summary>
        /// <param name="e">传递的参数</param>
        protected virtual void OnProgress(CommandExecutionProgressedEventArgs e)
        {
            // The null check covers the case with no subscribers; the event's backing field is
            // NonSerialized, so a deserialized command starts with none.
            if (null != Progress)
                Progress(this, e);
        }


        /// <summary>
        /// 命令执行前事件处理，该方法在命令正式执行前被调用（Do/Redo）
        /// </summary>
        public virtual void Prologue()
        { }
        /// <summary>
        /// 命令执行后事件处理，该方法在命令正式执行后被调用
        /// </summary>
        public virtual void Epilogue()
        { }

        /// <summary>
        /// 撤消命令所产生的作用
        /// </summary>
        /// <returns>若成功撤消命令的作用，返回true，否则返回false</returns>
        public virtual bool Undo()
        {
            // Default means the command cannot be undone; subclasses that support undo override
            // this.
            return false;
        }

        /// <summary>
        /// 重做被撤消的命令
        /// </summary>
        /// <returns>若成功重做上一次命令，返回true，否则返回false</returns>
        public virtual bool Redo()
        {
            // Default means redo is not supported, matching Undo.
            return false;
        }

        /// <summary>
        /// 命令是否需要被记录
        /// </summary>
        public virtual bool IsWindable
        {
            // By default every command is recorded.
            get { return true; }
        }

        /// <summary>
        /// 命令已经被清除
        /// </summary>
        public virtual bool IsPurged
        {
            get { return false; }
        }

        /// <summary>
        /// 判断命令是否可以被执行
        /// </summary>
        public virtual bool CanDo()
        {
            // Default allows execution unconditionally; subclasses narrow it.
            return true;
        }
        /// <summary>
        /// 命令执行时产生的错误
        /// </summary>
        public virtual ICommandError GetExecutionError()
        {
            return _executionError;
        }
        protected virtual void SetExecutionError(ICommandError value)
        {
            _executionError = value;
        }


        /// <summary>
        /// 计算命令的信息体校验码
        /// </summary>
        public virtual bool CalculateCRC(out uint crc)
        {
            // MaxValue together with false tells callers that no checksum was computed.
            crc = uint.MaxValue;
            return false;
        }


        public double TriggerTime
        {
            set { _TriggerTime = value; }
            get { return _TriggerTime; }
        }
        public virtual CommandInfo CustomCommandInfo
        {
            get
            {
                // Builds a new snapshot on each call, so it reflects QuerySuccess, UserData, the
                // simulate flag and the execution mode at the time of reading.
                return new CommandInfo(GetPublicType(), QuerySuccess(), UniqueId, _simulate, _executionMode, UserData);
            }
        }

        public virtual bool SetAttachment<T>(T property)
        {
            // Checks the runtime type's Serializable flag, since the attachment dictionary is
            // serialized with the command; a null property throws here because GetType is called
            // on it.
            if ((property.GetType().Attributes & System.Reflection.TypeAttributes.Serializable) == 0)
                throw new ArgumentException("Property is not serializable!");

            // The key is typeof(T), not the runtime type, so SetAttachment<object>(x) and
            // SetAttachment<Foo>(x) create two separate entries.
            _properties[typeof(T)] = property;

            // Always returns true; rejection is signalled only by the exception above.
            return true;
        }

        /// <summary>
        /// 命令是否仅仅模拟执行
        /// </summary>
        public virtual bool Simulate { get { return _simulate; } set { _simulate = value; } }

        /// <summary>
        /// 命令执行模式
        /// </summary>
        public virtual CommandExecutionMode ExecutionMode { get { return _executionMode; } set { _executionMode = value; } }

        public virtual Dictionary<Type, object> GetAttachments()
        {
            // Returns the live dictionary, so changes made by a caller affect the command's own
            // attachments.
            return _properties;
        }

        /// <summary>
        /// 命令的身份标识
        /// </summary>
        public virtual long UniqueId { get { return _uniqueId; } }

        /// <summary>
        /// 命令唯一名称
        /// </summary>
        /// <remarks>使用命令类的全名 + 命令名称（Name）+ 命令身份标识（UniqueId）形成的命令唯一
        /// 标识。</remarks>
        public virtual string UniqueName
        {
            get
            {
                // For a command of type My.SaveCmd named Save with id 7, this yields "[My.SaveCmd]
                // 'Save #7".
                return string.Format("[{0}] '{1} #{2}", this.GetType().FullName, this.Name, _uniqueId);
            }
        }
    }
}
