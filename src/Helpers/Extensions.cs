using UnityEngine;

namespace Galbetro.Helpers
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The same colour with another alpha.
        /// </summary>
        public static Color A(this Color color, float alpha)
        {
            return new Color(color.r, color.g, color.b, alpha);
        }
    }

    public static class VectorExtensions
    {
        /// <summary>
        /// The same vector with another x.
        /// </summary>
        public static Vector3 X(this Vector3 vector, float x)
        {
            return new Vector3(x, vector.y, vector.z);
        }
    }

    public static class MathfExtensions
    {
        /// <summary>
        /// Eases from start to end, fast first: the remaining share falls as (1 - t) to the power.
        /// t is clamped to 0..1.
        /// </summary>
        public static float EaseOut(float start, float end, float t, float power)
        {
            t = Mathf.Clamp01(t);

            return start + (end - start) * (1f - (float)System.Math.Pow(1f - t, power));
        }
    }

    public static class UIHelper
    {
        public static void Anchor(GameObject gameObject, Vector2 anchorMin, Vector2 anchorMax)
        {
            var rect = gameObject.GetComponent<RectTransform>();

            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
        }

        public static void Position(GameObject gameObject, float x, float y)
        {
            gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y);
        }
    }
}
