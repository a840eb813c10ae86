using System.Collections.Generic;

namespace Galbetro.Components
{
    /// <summary>
    /// Receives the events that an EventManager routes to it; keeps separate lists of the ids
    /// subscribed on the global manager and on local ones.
    /// </summary>
    public interface IEventSubscriber
    {
        IList<int> SubscribedEvents { get; }

        IList<int> GlobalSubscribedEvents { get; }

        void OnEvent(int eventName, object data);
    }
}
