using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 命令被记录时传递的参数类型
    /// </summary>
    public abstract class CommandWindingEventArgs : EventArgs
    {
        /// <summary>
        /// 命令信息。
        /// </summary>
        public abstract IWindInfo Info { get; }
    }
}
