using System;
using System.Linq;

namespace Braveren.AppFramework
{
    /// <summary>
    /// This interface is for the IWindInfo interface.
    /// It provides methods to show assemmbly information such as name,description and version.
    /// The interface will use for get informations from relative assembly via reflection inside.
    /// This interface mainly applies to the "Help Menu".
    /// </summary>
    public interface IWindInfo
    {
        /// <summary>
        /// The name of this plugin/module.
        /// </summary>
        string Name
        {
            // The name and the other members are read-only, so the Help Menu can display this
            // information but never alter it.
            get;
        }

        /// <summary>
        /// The description of this plugin/module.
        /// </summary>
        string Description
        {
            get;
        }

        /// <summary>
        /// The version of this plugin/module.
        /// </summary>
        uint Version
        {
            // An unsigned integer version, unlike the System.Version used by
            // IStatistics.GetVersionInfo.
            get;
        }
    }
}
