/*
 * Checks EventManager delivery. Subscriptions are keyed by event id, and a duplicate subscription
 * delivers only once. Removal works either per id or as a whole. Ids subscribed on Global are
 * recorded in a subscriber's GlobalSubscribedEvents, while a local manager records them in
 * SubscribedEvents and delivers on its own. A subscription added during a fire only takes effect
 * from the next fire.
 */
using System.Collections.Generic;
using Galbetro.Components;
using Galbetro.Components.Managers;
using UnityEngine;
using Xunit;

namespace Galbetro.Tests
{
    public class EventManagerTests : GameTest
    {
        /// <summary>
        /// A recording subscriber; During runs inside OnEvent so that a test can change
        /// subscriptions in the middle of a fire.
        /// </summary>
        private class Subscriber : IEventSubscriber
        {
            public List<(int, object)> Received { get; } = new List<(int, object)>();
            public IList<int> SubscribedEvents { get; } = new List<int>();
            public IList<int> GlobalSubscribedEvents { get; } = new List<int>();
            public System.Action<int> During;

            public void OnEvent(int eventName, object data)
            {
                Received.Add((eventName, data));
                During?.Invoke(eventName);
            }
        }

        [Fact]
        public void EventsReachTheirSubscribersUntilTheyUnsubscribe()
        {
            StartGame();
            var events = EventManager.Global;
            var first = new Subscriber();
            var second = new Subscriber();
            events.Subscribe(first, 1001, 1002);
            // Subscribing to 1001 a second time must not double delivery: first receives the 1001
            // fire only once.
            events.Subscribe(first, 1001);
            events.Subscribe(second, 1002);

            events.Fire(1001, "data");
            // No one subscribes to 1003, so this fire reaches nobody.
            events.Fire(1003);
            Assert.Equal(new[] { (1001, (object)"data") }, first.Received);
            Assert.Empty(second.Received);
            // The global manager records ids in GlobalSubscribedEvents and leaves SubscribedEvents
            // empty.
            Assert.Contains(1002, first.GlobalSubscribedEvents);
            Assert.Empty(first.SubscribedEvents);

            // Dropping 1001 leaves first subscribed to 1002, so of the next two fires it receives
            // only 1002, bringing its total to two.
            events.Unsubscribe(first, 1001);
            events.Fire(1001);
            events.Fire(1002);
            Assert.Equal(2, first.Received.Count);
            Assert.Single(second.Received);

            // Unsubscribe without ids removes all of first's subscriptions and empties its list.
            events.Unsubscribe(first);
            events.Fire(1002);
            Assert.Equal(2, first.Received.Count);
            Assert.Empty(first.GlobalSubscribedEvents);
            Assert.Equal(2, second.Received.Count);
        }

        [Fact]
        public void ChangesDuringAFireTakeEffectFromTheNextFire()
        {
            StartGame();
            var events = EventManager.Global;
            var late = new Subscriber();
            // The subscription made inside the first fire does not see that fire; late receives
            // only the second one.
            var first = new Subscriber { During = id => events.Subscribe(late, id) };
            events.Subscribe(first, 1001);

            events.Fire(1001);
            Assert.Empty(late.Received);
            events.Fire(1001);
            Assert.Single(late.Received);
        }

        [Fact]
        public void ALocalManagerKeepsItsOwnSubscriptions()
        {
            StartGame();
            // A separate EventManager component keeps its subscriptions apart from Global and
            // records them in SubscribedEvents.
            var local = new GameObject("Local").AddComponent<EventManager>();
            var subscriber = new Subscriber();
            local.Subscribe(subscriber, 1001);
            EventManager.Global.Subscribe(subscriber, 1002);

            // This Global fire of 1001 reaches nobody, because 1001 was subscribed only on the
            // local manager.
            EventManager.Global.Fire(1001);
            local.Fire(1001);
            Assert.Single(subscriber.Received);
            Assert.Equal(new[] { 1001 }, subscriber.SubscribedEvents);

            // Unsubscribing from the local manager leaves the global 1002 subscription in place.
            local.Unsubscribe(subscriber);
            EventManager.Global.Fire(1002);
            Assert.Equal(2, subscriber.Received.Count);
        }
    }
}
