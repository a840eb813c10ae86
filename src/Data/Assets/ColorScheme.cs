using UnityEngine;

namespace Galbetro.Data.Assets
{
    /// <summary>
    /// One colour theme: the poly material's lights, the background gradient, the UI font and the
    /// edge colours.
    /// </summary>
    public class ColorScheme : ScriptableObject
    {
        public Color MaterialSky = new Color(0.55f, 0.75f, 0.95f);
        public Color MaterialBounce = new Color(0.25f, 0.3f, 0.45f);
        public Color MaterialHighlight = new Color(1f, 1f, 1f);
        public Color Global = new Color(0.2f, 0.2f, 0.25f);

        public Color GradientTop = new Color(0.3f, 0.5f, 0.8f);
        public Color GradientBottom = new Color(0.1f, 0.15f, 0.3f);

        public Color Font = Color.white;

        public Color Highlight = new Color(1f, 0.85f, 0.3f);
        public Color Glow = new Color(1f, 0.9f, 0.5f, 0.5f);
        public Color Degen = new Color(0.9f, 0.2f, 0.2f);
    }
}
