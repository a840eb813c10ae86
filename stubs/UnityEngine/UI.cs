// Stand-in for Unity's UI graphics (UnityEngine.UI): Text and Image keep what is set on them;
// nothing is drawn, and a text's preferred width is estimated from its length and font size.
namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
        public int fontSize = 14;
    }

    public class Image : MaskableGraphic
    {
    }

    public static class LayoutUtility
    {
        public static float GetPreferredWidth(RectTransform rect)
        {
            var text = rect.GetComponent<Text>();
            return text == null ? 0f : text.text.Length * text.fontSize * 0.5f;
        }
    }
}
