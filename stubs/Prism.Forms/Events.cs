// Stand-in for Prism.Core's Prism.Events: an event aggregator whose events call their subscribers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public class SubscriptionToken
    {
    }

    public abstract class EventBase
    {
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly List<(SubscriptionToken token, Action<TPayload> action, Predicate<TPayload> filter)> subscriptions = new List<(SubscriptionToken, Action<TPayload>, Predicate<TPayload>)>();

        public SubscriptionToken Subscribe(Action<TPayload> action) => Subscribe(action, ThreadOption.PublisherThread, false, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption) => Subscribe(action, threadOption, false, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);

        /// <summary>
        /// threadOption and keepSubscriberReferenceAlive are ignored: every action runs on the
        /// publishing thread and is held strongly, whereas Prism can dispatch to the UI or a
        /// background thread and by default keeps only a weak reference.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter = null)
        {
            var token = new SubscriptionToken();
            lock (subscriptions) subscriptions.Add((token, action, filter));
            return token;
        }

        public void Unsubscribe(Action<TPayload> action)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.action == action);
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (subscriptions) subscriptions.RemoveAll(s => s.token == token);
        }

        public void Publish(TPayload payload)
        {
            List<(SubscriptionToken token, Action<TPayload> action, Predicate<TPayload> filter)> current;
            lock (subscriptions) current = subscriptions.ToList();
            foreach (var s in current.Where(s => s.filter == null || s.filter(payload)))
            {
                s.action(payload);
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
                if (!events.TryGetValue(typeof(TEventType), out var e))
                {
                    e = new TEventType();
                    events[typeof(TEventType)] = e;
                }
                return (TEventType)e;
            }
        }
    }
}
