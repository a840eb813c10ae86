/*
 * Dispatches integer-keyed events to subscribers. Each manager keeps a dictionary from event id to
 * a subscriber list, and a manager marked IsGlobal becomes the static Global instance that other
 * components use. Subscribing records each id on the subscriber, in its global or local list
 * depending on the manager, so Unsubscribe can later remove it from exactly those lists. Fire
 * walks a buffered copy of each list, which is rebuilt from the live list the next time it is read
 * after a change.
 */
using System.Collections.Generic;
using UnityEngine;
using Galbetro.Helpers;

namespace Galbetro.Components.Managers
{
    public class EventManager : BaseComponent
    {
        /// <summary>
        /// Keys are compared directly and each id is its own hash.
        /// </summary>
        private static IntComparer EventComparer = new IntComparer();

        public static EventManager Global;

        public bool IsGlobal;

        private IDictionary<int, EventSubscriberList> _events;

        protected override void Awake()
        {
            // Only a manager with IsGlobal set replaces Global; if several have it, the last to
            // awaken wins.
            if (IsGlobal)
                Global = this;

            // 30 is only the initial capacity; the dictionary grows as more ids are used.
            _events = new Dictionary<int, EventSubscriberList>(30, EventComparer);
        }

        public void Subscribe(IEventSubscriber subscriber, params int[] events)
        {
            // A subscriber keeps separate global and local id lists, chosen by the kind of manager
            // it subscribes to.
            var subscribedEvents = IsGlobal ? subscriber.GlobalSubscribedEvents : subscriber.SubscribedEvents;

            for (var a = 0; a < events.Length; a++)
            {
                if (!SubscribedEvents.QContains(events[a]))
                {
                    AddSubscription(events[a], subscriber);
                    subscribedEvents.Add(events[a]);
                }
            }
        }

        public void Fire(int eventName)
        {
			Fire(eventName, null);
        }

		public void Fire(int eventName, object eventData)
		{
			Fire(eventName, eventData, false);
		}

		public void Fire(int eventName, object eventData, bool allowLateFire)
		{
            // Firing an id that has no list creates and stores an empty one, because
            // GetSubscribers auto-creates by default.
            IList<IEventSubscriber> subscribers = GetSubscribers(eventName).Events;
            for (var a = 0; a < subscribers.Count; a++)
            {
                subscribers[a].OnEvent(eventName, eventData);
            }
		}

        public void Unsubscribe(IEventSubscriber subscriber)
        {
            // Uses the ids recorded when subscribing, so ids subscribed on the other kind of
            // manager are left alone; the record is cleared afterwards.
            var subscribedEvents = IsGlobal ? subscriber.GlobalSubscribedEvents : subscriber.SubscribedEvents;

            EventSubscriberList subscriberList;

            for (var a = 0; a < subscribedEvents.Count; a++)
            {
                subscriberList = GetSubscribers(subscribedEvents[a], false);
                if (subscriberList != null)
                    subscriberList.Remove(subscriber);
            }

            subscribedEvents.Clear();
        }

        public void Unsubscribe(IEventSubscriber subscriber, params int[] events)
        {
            // An empty id array does nothing; only the single-argument overload removes every
            // subscription.
            if (events.Length > 0)
            {
                var subscribedEvents = IsGlobal ? subscriber.GlobalSubscribedEvents : subscriber.SubscribedEvents;

                EventSubscriberList subscribers;

                for (var a = 0; a < events.Length; a++)
                {
                    subscribers = GetSubscribers(events[a], false);

                    // Ids that have no list yet are skipped, so they also stay in the subscriber's
                    // own record.
                    if (subscribers != null)
                    {
                        subscribedEvents.QRemove(events[a]);
                        subscribers.Remove(subscriber);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the stored list; with autoCreate it registers a new empty list, and without it
        /// returns null when none exists.
        /// </summary>
        private EventSubscriberList GetSubscribers(int eventName, bool autoCreate = true)
        {
            if (_events.ContainsKey(eventName))
                return _events[eventName];
			else if (autoCreate)
			{
				var subscribers = new EventSubscriberList ();
				_events.Add (eventName, subscribers);
				
				return subscribers;
			}
			
			return null;
        }

        private void AddSubscription(int eventName, IEventSubscriber subscriber)
        {
            var subscribers = GetSubscribers(eventName, true);

            // Prevents the same subscriber being added twice under one id.
            if (!subscribers.Contains(subscriber))
                subscribers.Add(subscriber);
        }
    }

    class EventSubscriberList
    {
        private IList<IEventSubscriber> _subscribers;
        /// <summary>
        /// Set by every Add and Remove so that Events knows the buffer is stale.
        /// </summary>
        private bool _eventsChanged;

        private IList<IEventSubscriber> _subscriberBuffer;

        public EventSubscriberList()
        {
            _subscribers = new List<IEventSubscriber>(30);
            _subscriberBuffer = new List<IEventSubscriber>(30);
        }

        public void Add(IEventSubscriber subscriber)
        {
            _subscribers.Add(subscriber);
            _eventsChanged = true;
        }

        public void Remove(IEventSubscriber subscriber)
        {
            _subscribers.QRemove(subscriber);
            _eventsChanged = true;
        }

        public bool Contains(IEventSubscriber subscriber)
        {
            return _subscribers.QContains(subscriber);
        }

        public IList<IEventSubscriber> Events
        {
            get
            {
                // The buffer is also rebuilt whenever it is empty, so a list with no subscribers
                // is copied again, still empty, on every read.
                if (_eventsChanged || _subscriberBuffer.Count == 0)
                {
                    _subscriberBuffer.Clear();

                    for (var a = 0; a < _subscribers.Count; a++)
                    {
                        _subscriberBuffer.Add(_subscribers[a]);
                    }

                    _eventsChanged = false;
                }

                return _subscriberBuffer;
            }
        }
    }

    public class IntComparer : IEqualityComparer<int>
    {
        public bool Equals(int x, int y)
        {
            return x == y;
        }

        public int GetHashCode(int obj)
        {
            return obj;
        }
    }
}
