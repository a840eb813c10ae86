using UnityEngine;

namespace Galbetro.Data.EventData.Gesture
{
    /// <summary>
    /// Sent with TouchMove: the pointer's move this frame as a share of the screen's size.
    /// </summary>
    public class SwipeGestureData
    {
        public Vector2 NormalizedSwipeDelta;
    }
}
