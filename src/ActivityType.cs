namespace Braveren.AppFramework
{
    /// <summary>
    /// Kind of activity reported to IStatistics; every kind other than User counts as non-user
    /// activity.
    /// </summary>
    public enum ActivityType
    {
        /// <summary>
        /// Mouse movement or keyboard activity of the user.
        /// </summary>
        User,
        /// <summary>
        /// File I/O.
        /// </summary>
        FileIO,
        /// <summary>
        /// Playback.
        /// </summary>
        Playback,
        /// <summary>
        /// Encoding.
        /// </summary>
        Encoding,
    }
}
