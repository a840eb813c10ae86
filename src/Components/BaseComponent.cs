using System.Collections.Generic;
using UnityEngine;

namespace Galbetro.Components
{
    /// <summary>
    /// Base of the game's components: Awake subscribes to events through SubscribeEvents, and
    /// OnEvent receives them.
    /// </summary>
    public class BaseComponent : MonoBehaviour, IEventSubscriber
    {
        public IList<int> SubscribedEvents { get; } = new List<int>();

        public IList<int> GlobalSubscribedEvents { get; } = new List<int>();

        protected virtual void Awake()
        {
            this.SubscribeEvents();
        }

        protected virtual void Start()
        {
        }

        public virtual void SubscribeEvents()
        {
        }

        public virtual void OnEvent(int eventName, object data)
        {
        }
    }
}
