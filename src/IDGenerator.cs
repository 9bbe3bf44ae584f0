using System.Threading;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Hands out process-wide unique ids.
    /// </summary>
    public static class IDGenerator
    {
        private static long _lastID;

        /// <summary>
        /// A new id on each call, safe across threads.
        /// </summary>
        public static long GetNewID()
        {
            return Interlocked.Increment(ref _lastID);
        }
    }
}
