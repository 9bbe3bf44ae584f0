using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 命令正式执行前传递的参数类型
    /// </summary>
    public abstract class CommandExecutingEventArgs : EventArgs
    {
        /// <summary>
        /// 取得命令执行信息附加属性
        /// </summary>
        public abstract T GetAttachment<T>();

        /// <summary>
        /// 命令正式执行前的信息
        /// </summary>
        /// <remarks>在命令正式执行前传递给客户的消息，同样可以由客户指定其内容的解释</remarks>
        public abstract ICommandInfo CustomCommandInfo { get; }
    }
}
