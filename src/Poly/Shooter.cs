namespace Galbetro.Components.Poly
{
    using Managers;
    using Helpers.Enums;
    using UnityEngine;

    /// <summary>
    /// Sits below the poly; each tap during a run hits the active edge that faces it.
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

        /// <summary>
        /// The active edge facing the shooter: the side that the line from the poly's centre
        /// toward the shooter crosses, seen in the edges' own plane (EdgeContainer's local x-z
        /// plane). Where the line runs through a corner, the side whose crossing lies further
        /// from its ends wins.
        /// </summary>
        public Edge NearestEdge()
        {
            var container = Polyhedron.Instance.EdgeContainer.transform;
            var toShooter = container.InverseTransformPoint(this.transform.position);
            Edge nearest = null;
            var nearestInside = float.MinValue;

            foreach (var edge in container.GetComponentsInChildren<Edge>())
            {
                // An edge's scaled local y axis runs from one end of its side to the other.
                var start = container.InverseTransformPoint(edge.transform.TransformPoint(0.5f * Vector3.down));
                var side = container.InverseTransformPoint(edge.transform.TransformPoint(0.5f * Vector3.up)) - start;
                var cross = Cross(toShooter, side);

                if (cross == 0f || Cross(start, side) / cross <= 0f)
                {
                    continue;
                }

                // Where the line crosses the side, from 0 at its start to 1 at its end.
                var along = Cross(start, toShooter) / cross;
                var inside = Mathf.Min(along, 1f - along);

                if (inside > nearestInside)
                {
                    nearest = edge;
                    nearestInside = inside;
                }
            }

            return nearest;
        }

        private static float Cross(Vector3 a, Vector3 b) => a.x * b.z - a.z * b.x;
    }
}
