using System;

namespace Braveren.AppFramework.Constants
{
    /// <summary>
    /// An error produced while a command runs.
    /// </summary>
    public interface ICommandError
    {
    }
}
