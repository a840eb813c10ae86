namespace Galbetro.Components.Poly
{
    using UnityEngine;

    /// <summary>
    /// What a shooter fires; ShooterIndex 1 is the player's, whose hits play the effects.
    /// </summary>
    public class Bullet : MonoBehaviour
    {
        public int ShooterIndex;
    }
}
