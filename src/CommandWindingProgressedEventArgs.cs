using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 记录命令的进度时传递的参数类型
    /// </summary>
    public abstract class CommandWindingProgressedEventArgs : EventArgs
    {
        /// <summary>
        /// 进度报告
        /// </summary>
        /// <remarks>指示已经记录命令的百分比</remarks>
        public abstract double Progress { get; }
    }
}
