using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 命令进度信息事件参数
    /// </summary>
    public abstract class CommandExecutionProgressedEventArgs : EventArgs
    {
        /// <summary>
        /// 获得命令中执行属性
        /// </summary>
        public abstract T GetAttachment<T>();
        /// <summary>
        /// 进度信息
        /// </summary>
        public abstract double Progress { get; }

        /// <summary>
        /// 命令进度信息
        /// </summary>
        /// <remarks>随进度报告提交的信息，可以由命令的客户对其内容进行解释</remarks>
        public abstract ICommandInfo CustomCommandInfo { get; }
    }
}
