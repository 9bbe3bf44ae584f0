namespace Braveren.AppFramework
{
    /// <summary>
    /// An event that one part publishes through PublicEvent; handlers of its delegate type are
    /// attached to it and detached again.
    /// </summary>
    public interface IPublicEvent
    {
        void Attach(System.MulticastDelegate Handler);
        void Detach(System.MulticastDelegate Handler);
    }

    /// <summary>
    /// Asks the receiver to free what it holds in memory (IStatistics.FlushCacheRequest).
    /// </summary>
    public delegate void FlushCache(object Hint);

    /// <summary>
    /// Asks the receiver to suspend or resume its background work (IStatistics.ControlBackgroundActivity).
    /// </summary>
    public delegate void ControlBackgroundActivity(bool bSuspend, object Hint);
}
