using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 命令被记录后传递的参数类型
    /// </summary>
    public abstract class CommandWindedEventArgs : EventArgs
    {
        /// <summary>
        /// 命令信息
        /// </summary>
        public abstract IWindInfo Info { get; }
        /// <summary>
        /// 命令是否被记录成功
        /// </summary>
        public abstract bool Success { get; }
        /// <summary>
        /// 命令被记录到的命令档案的版本
        /// </summary>
        public abstract uint Version { get; }
    }
}
