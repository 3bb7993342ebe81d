// Stand-in for the engine's UI components (UnityEngine.UI): they hold their data.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class Selectable : MonoBehaviour
    {
        public Navigation navigation { get; set; } = new() { mode = Navigation.Mode.Automatic };
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }

        /// <summary>
        /// Nothing in this stub raises onClick from pointer or submit input as the engine's Button
        /// does, so it fires only when invoked directly.
        /// </summary>
        public ButtonClickedEvent onClick { get; } = new();
    }

    public class Scrollbar : Selectable
    {
        public float value { get; set; }
    }

    public abstract class LayoutGroup : MonoBehaviour { }

    public struct Navigation
    {
        public enum Mode { None = 0, Automatic = 3 }

        public Mode mode { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }

        internal static ColorBlock defaultColorBlock => new()
        {
            normalColor = Color.white,
            highlightedColor = new Color(0.96f, 0.96f, 0.96f),
            pressedColor = new Color(0.78f, 0.78f, 0.78f),
            selectedColor = new Color(0.96f, 0.96f, 0.96f),
        };
    }
}
