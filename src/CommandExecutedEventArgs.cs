using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 命令执行后传递的参数类型
    /// </summary>
    public abstract class CommandExecutedEventArgs : EventArgs
    {
        /// <summary>
        /// 获取命令执行信息附加属性（传递给客户）
        /// </summary>
        public abstract T GetAttachment<T>();
        /// <summary>
        /// 命令执行结果
        /// </summary>
        public abstract bool ExecutionSuccess { get; }
        /// <summary>
        /// 命令执行后命令档案的版本
        /// </summary>
        public abstract uint Version { get; }

        /// <summary>
        /// 命令执行后的信息，由客户自行解释
        /// </summary>
        public abstract ICommandInfo CustomCommandInfo { get; }
    }
}
