using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// 命令信息
    /// </summary>
    /// <remarks>将命令的一些特征抽象为命令的信息。查询当前命令所支持的接口，
    /// 执行结果，命令身份标识，模拟执行或真正执行。该类有一个属性成员为命
    /// 令所带入的用户自定义参数，实现该属性可以满足扩展的需求。</remarks>
    public class CommandInfo : ICommandInfo
    {
        /// <summary>
        /// Every field is set only by the constructor, so instances cannot change after they are
        /// built.
        /// </summary>
        private Type _type = null;
        private bool _success;
        private long _uniqueId;
        private bool _simulate;
        private object _userData;
        private CommandExecutionMode _executionMode;

        /// <summary>
        /// 私有默认构造函数
        /// </summary>
        private CommandInfo()
        { }

        /// <summary>
        /// 命令信息构造函数
        /// </summary>
        /// <param name="type">命令支持的接口类型</param>
        /// <param name="success">命令执行结果</param>
        /// <param name="uniqueId">命令身份标识</param>
        /// <param name="simulate">命令模拟执行标志</param>
        /// <param name="executionMode">binary values of command execution mode</param>
        /// <param name="userData">用户自定义参数</param>
        public CommandInfo(Type type, bool success, long uniqueId, bool simulate, CommandExecutionMode executionMode, object userData)
        {
            _type = type;
            _success = success;
            _uniqueId = uniqueId;
            _simulate = simulate;
            _executionMode = executionMode;
            _userData = userData;
        }

        // ICommandInfo 成员

        /// <summary>
        /// 命令支持的接口类型，该类型值由命令的客户来解释。
        /// </summary>
        public virtual Type CommandType
        {
            get { return _type; }
        }
        /// <summary>
        /// 命令执行结果
        /// </summary>
        public virtual bool Success
        {
            get { return _success; }
        }
        /// <summary>
        /// 命令身份标志
        /// </summary>
        public virtual long CommandUniqueId
        {
            get { return _uniqueId; }
        }
        /// <summary>
        /// 命令是否为模拟执行
        /// </summary>
        public virtual bool Simulate
        {
            get { return _simulate; }
        }
        /// <summary>
        /// 用户自定义参数
        /// </summary>
        public virtual object UserData
        {
            get { return _userData; }
        }

        public virtual CommandExecutionMode ExecutionMode { get { return _executionMode; } }
    }
}
