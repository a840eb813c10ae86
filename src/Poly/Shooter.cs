namespace Galbetro.Components.Poly
{
    using Managers;
    using Helpers.Enums;
    using UnityEngine;

    /// <summary>
    /// Sits below the poly; each tap during a run hits the active edge nearest to it.
    /// </summary>
    public class Shooter : BaseComponent
    {
        private static readonly int[] EventTypes = {
            EventType.OnTap
        };

        public Bullet Bullet;

        public override void SubscribeEvents()
        {
            EventManager.Global.Subscribe(this, EventTypes);
        }

        public override void OnEvent(int eventName, object data)
        {
            if (eventName == EventType.OnTap && Polyhedron.Instance.GameState == GameState.Started)
            {
                var target = this.NearestEdge();

                if (target != null)
                {
                    target.Hit(this.Bullet);
                }
            }
        }

        public Edge NearestEdge()
        {
            Edge nearest = null;
            var nearestDistance = float.MaxValue;

            foreach (var edge in Polyhedron.Instance.EdgeContainer.GetComponentsInChildren<Edge>())
            {
                var distance = Vector3.Distance(edge.transform.position, this.transform.position);

                if (distance < nearestDistance)
                {
                    nearest = edge;
                    nearestDistance = distance;
                }
            }

            return nearest;
        }
    }
}
