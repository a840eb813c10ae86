using System.Collections.Generic;
using Galbetro.Helpers.Enums;
using UnityEngine;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Pools objects made from prefabs: a deactivated object is handed out again before a new one
    /// is made.
    /// </summary>
    public class ComponentManager : BaseComponent
    {
        public static ComponentManager Instance { get; private set; }

        /// <summary>
        /// One prefab per PoolableType, in its order.
        /// </summary>
        public List<GameObject> Prefabs;

        private readonly Dictionary<PoolableType, List<GameObject>> Pools = new Dictionary<PoolableType, List<GameObject>>();

        protected override void Awake()
        {
            Instance = this;

            base.Awake();
        }

        public T GetPooledComponent<T>(PoolableType type) where T : Component
        {
            List<GameObject> pool;

            if (!Pools.TryGetValue(type, out pool))
            {
                pool = new List<GameObject>();
                Pools.Add(type, pool);
            }

            var pooled = pool.Find(p => !p.activeSelf);

            if (pooled == null)
            {
                pooled = Object.Instantiate(Prefabs[(int)type]);
                pool.Add(pooled);
            }

            pooled.SetActive(true);

            return pooled.GetComponent<T>();
        }
    }
}
