using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// This is the IStatistic Interface, it gives access to important statistical functions
    /// because most internal parts needs information about overall status for uptime,
    /// idle time and so on.
    /// </summary>
    public interface IStatistics:IPublicInterface
    {
        /// <summary>
        /// <para>Returns the distance of the mouse's movement and the result in moves per second
        /// since the last call of the function. <br></br></para>
        ///
        /// <para>Also resets the counters, so that the next call will reflect the total distance
        /// since the last call. <br></br></para>
        /// </summary>
        /// <param name="Distance">the distance of the mouse movements</param>
        /// <param name="MovesPerSecond">the result of the distance moved in moves per second</param>
        /// <returns>returns whether the mouse was moved since last time or not.</returns>
        bool GetMouseStatistics(out double Distance, out int MovesPerSecond);

        /// <summary>
        /// Get version information for this Media Composer build. <br/>
        /// 
        /// Build number, SKU and customer release information.
        /// </summary>
        /// <param name="Build">The version of this build</param>
        /// <param name="SKU">The SKU of the machine this is installed on</param>
        /// <returns>Whether the information was available or not</returns>
        bool GetVersionInfo(out Version Build, out string SKU);

        /// <summary>
        /// This method sets the version information for this Media Composer build. <br/>
        /// Build number, SKU and customer release information.
        /// </summary>
        /// <param name="Build">The version of this build</param>
        /// <param name="SKU">The SKU of the machine this is installed on</param>
        /// <returns>Whether the information was available or not</returns>
        bool SetVersionInfo(Version Build, string SKU);

        /// <summary>
        /// Gets whether Media Composer has been built as a customer release.
        /// </summary>
        bool IsCustomerReleaseBuild
        {
            // Implementations only expose this flag; it is set from outside the interface, so
            // callers can read it but never change it through IStatistics.
            get;
        }

        /// <summary>
        /// Reports a user activity of the given type, e.g. mouse movement, keyboard activity,
        /// file I/O, playback or encoding.
        /// </summary>
        /// <param name="type">activity type that should be reported</param>
        void ReportUptimeActivity(ActivityType type);


        /// <summary>
        /// Obtains the uptime in seconds.
        /// </summary>
        /// <returns>returns the uptime in seconds</returns>
        double QueryUptime();


        /// <summary>
        /// Returns the absolute timestamp of the last activity, or one of the specifed type.
        /// The time returned is the absolute time as read from the system clock. 
        /// </summary>
        /// <param name="type">activity type e.g. Idle, Mouse,..</param>
        /// <returns>the absolute timestamp of the last activity, or one of the specifed type</returns>
        double GetLastActivity(ActivityType type);


        /// <summary>
        /// <para>Returns information about the computer's memory usage. The information is returned in a <br></br>
        ///  <ref>MemoryInfo</ref> structure. </para>
        /// </summary>
        /// <returns> memory information </returns>
        MemoryInfo GetMemoryInfo();
        /// <summary>
        /// Takes an untyped hint object, so callers can pass any context without the interface
        /// depending on its type; it returns nothing, so a flush request cannot report success or
        /// failure.
        /// </summary>
        void FlushCacheRequest(Object Hint);

        /// <summary>
        /// <para>Enables background tasks to suspend themselves when the application is very busy. </para>
        /// </summary>
        /// <param name="bSuspend">true for suspending background activity, false otherwise</param>
        /// <param name="Hint">any Object to provide context, might be diagnosed in the future</param>
        void ControlBackgroundActivity(bool bSuspend, Object Hint);
    }
}
