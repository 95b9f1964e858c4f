// Stand-in for the engine's UI graphics (UnityEngine.UI) and TextMeshPro text: plain components
// holding what the plugin sets; nothing is drawn.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        /// <summary>
        /// A plain field here; in Unity, setting a Graphic's color also marks it for redraw.
        /// </summary>
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }
}

namespace TMPro
{
    public enum FontStyles { Normal, Bold }
    public enum TextAlignmentOptions { Center, Right }
    public enum TextWrappingModes { NoWrap }
    public enum TextOverflowModes { Overflow }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public float fontSize;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public Color32 outlineColor;
        public float outlineWidth;
        public bool enableAutoSizing;
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }
}
