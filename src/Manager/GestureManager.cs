using Galbetro.Components.Managers;
using Galbetro.Data.EventData.Gesture;
using Galbetro.Helpers.Enums;
using UnityEngine;

namespace Galbetro.Components.Manager
{
    /// <summary>
    /// Turns the pointer into gestures: a press released without moving is a tap; a drag sends
    /// TouchMove each frame it moves and TouchEnd on release.
    /// </summary>
    public class GestureManager : BaseComponent
    {
        private Vector3 LastPosition;
        private bool Moved;

        private readonly SwipeGestureData SwipeData = new SwipeGestureData();

        protected void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                LastPosition = Input.mousePosition;
                Moved = false;
            }
            else if (Input.GetMouseButton(0))
            {
                var delta = Input.mousePosition - LastPosition;

                if (delta != Vector3.zero)
                {
                    Moved = true;
                    LastPosition = Input.mousePosition;

                    SwipeData.NormalizedSwipeDelta = new Vector2(delta.x / Screen.width, delta.y / Screen.height);

                    EventManager.Global.Fire(EventType.TouchMove, SwipeData);
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                EventManager.Global.Fire(Moved ? EventType.TouchEnd : EventType.OnTap);
            }
        }
    }
}
