// Stand-in for Prism 4's event aggregator (Microsoft.Practices.Prism.Events), which NuGet does not
// serve here. Only the members this project calls: one event object per type, subscribers called
// in the order they subscribed, on the publisher's thread.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Prism.Events
{
    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
    }

    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Action<TPayload>> subscribers = new List<Action<TPayload>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            lock (subscribers)
            {
                // Subscribers are kept by strong reference and never removed here, unlike Prism,
                // whose Subscribe(action) holds them by weak reference, so a subscriber whose
                // target is collected stops being called.
                subscribers.Add(action);
            }
            return new SubscriptionToken();
        }

        public void Publish(TPayload payload)
        {
            Action<TPayload>[] current;
            lock (subscribers)
            {
                current = subscribers.ToArray();
            }
            foreach (Action<TPayload> subscriber in current)
            {
                subscriber(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (events)
            {
                EventBase existing;
                if (!events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }
}
