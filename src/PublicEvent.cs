using System;
using System.Collections.Generic;
using System.Reflection;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Static registry of published events, keyed by the delegate type each event holds. A handler
    /// of delegate type T goes to every event published for T, also to ones published after it was
    /// attached.
    /// </summary>
    public class PublicEvent
    {
        private class EventEntry
        {
            public List<IPublicEvent> Events = new List<IPublicEvent>();
            public List<MulticastDelegate> Handlers = new List<MulticastDelegate>();
        }

        /// <summary>
        /// Publishes ev under the type of its delegate field (e.g. PublishEvent_FlushCache under
        /// FlushCache), and attaches the handlers already attached for that type.
        /// </summary>
        public static void Publish(IPublicEvent ev)
        {
            EventEntry info = GetInfo(DelegateTypeOf(ev));
            info.Events.Add(ev);
            foreach (MulticastDelegate handler in info.Handlers)
            {
                ev.Attach(handler);
            }
        }

        public static void Attach<T>(T handler)
        {
            MulticastDelegate del = (MulticastDelegate)(object)handler;
            EventEntry info = GetInfo(typeof(T));
            info.Handlers.Add(del);
            foreach (IPublicEvent ev in info.Events)
            {
                ev.Attach(del);
            }
        }

        /// <summary>
        /// Detaches one copy of handler, as delegate -= does.
        /// </summary>
        public static void Detach<T>(T handler)
        {
            MulticastDelegate del = (MulticastDelegate)(object)handler;
            EventEntry info = GetInfo(typeof(T));
            info.Handlers.Remove(del);
            foreach (IPublicEvent ev in info.Events)
            {
                ev.Detach(del);
            }
        }

        private static Type DelegateTypeOf(IPublicEvent ev)
        {
            foreach (FieldInfo field in ev.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (typeof(MulticastDelegate).IsAssignableFrom(field.FieldType))
                {
                    return field.FieldType;
                }
            }
            throw new ArgumentException("The event holds no delegate field.", "ev");
        }

        private static EventEntry GetInfo(Type delegateType)
        {
            EventEntry info;
            if (!_events.TryGetValue(delegateType, out info))
            {
                info = new EventEntry();
                _events.Add(delegateType, info);
            }
            return info;
        }

        private static Dictionary<Type, EventEntry> _events = new Dictionary<Type, EventEntry>();
    }
}
