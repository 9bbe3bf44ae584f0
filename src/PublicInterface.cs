/*
 * Two IPublicEvent holders, each wrapping one multicast delegate. Attach and Detach cast the
 * untyped handler to that delegate type and add or remove it. Execute calls every attached handler
 * and does nothing when none is attached.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Braveren.AppFramework
{
    internal class PublishEvent_FlushCache : IPublicEvent
    {
        FlushCache Flush;

        #region IPublicEvent Members

        public void Attach(System.MulticastDelegate Handler)
        {
            // The cast throws InvalidCastException at run time if Handler is not a FlushCache.
            Flush += (FlushCache)Handler;
        }

        public void Detach(System.MulticastDelegate Handler)
        {
            // Removing a handler that was never attached leaves the list unchanged.
            Flush -= (FlushCache)Handler;
        }

        public void Execute(object Hint)
        {
            if (Flush != null)
                Flush(Hint);
        }

        #endregion
    }

    internal class PublishEvent_ControlBackgroundActivity : IPublicEvent
    {
        ControlBackgroundActivity CBA;

        #region IPublicEvent Members

        public void Attach(System.MulticastDelegate Handler)
        {
            CBA += (ControlBackgroundActivity)Handler;
        }

        public void Detach(System.MulticastDelegate Handler)
        {
            CBA -= (ControlBackgroundActivity)Handler;
        }

        public void Execute(bool bSuspend, object Hint)
        {
            if (CBA != null)
                CBA(bSuspend, Hint);
        }

        #endregion
    }




}
