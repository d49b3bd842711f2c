// Stand-in for uGUI (UnityEngine.UI) written for this project; it is not Unity's UI package.
// No rendering and no layout: every layout value is stored as set. Button.onClick.Invoke() is a click;
// setting Toggle.isOn to a new value fires onValueChanged, SetIsOnWithoutNotify does not.
// The components derive from MonoBehaviour, as uGUI's do.
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        /// <summary>
        /// Defaults to all zero, transparent black, where Unity's Graphic starts white;
        /// raycastTarget below starts false, where Unity's starts true.
        /// </summary>
        public Color color { get; set; }

        public bool raycastTarget { get; set; }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type
        {
            Sliced,
        }

        public Sprite sprite { get; set; }

        public Type type { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; }

        public Graphic targetGraphic { get; set; }
    }

    public class Button : Selectable
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable
    {
        private bool m_IsOn;

        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            m_IsOn = value;
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType
        {
            Clamped,
        }

        public enum ScrollbarVisibility
        {
            Permanent,
        }

        public RectTransform content { get; set; }

        public RectTransform viewport { get; set; }

        /// <summary>
        /// horizontal, vertical and scrollSensitivity default to false, false and zero here;
        /// Unity's ScrollRect defaults to true, true and 1.
        /// </summary>
        public bool horizontal { get; set; }

        public bool vertical { get; set; }

        public Scrollbar verticalScrollbar { get; set; }

        public ScrollbarVisibility verticalScrollbarVisibility { get; set; }

        public MovementType movementType { get; set; }

        public float scrollSensitivity { get; set; }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            BottomToTop,
        }

        public Direction direction { get; set; }

        public RectTransform handleRect { get; set; }

        public float size { get; set; }
    }

    public class LayoutElement : MonoBehaviour
    {
        /// <summary>
        /// Unset sizes read 0 here; Unity uses -1 for a preferred size that is not set.
        /// </summary>
        public float preferredWidth { get; set; }

        public float preferredHeight { get; set; }

        public float flexibleWidth { get; set; }

        public float flexibleHeight { get; set; }
    }

    public abstract class LayoutGroup : MonoBehaviour
    {
        /// <summary>
        /// Null until set; Unity starts with an empty RectOffset.
        /// </summary>
        public RectOffset padding { get; set; }

        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }

        public bool childControlWidth { get; set; }

        public bool childControlHeight { get; set; }

        public bool childForceExpandWidth { get; set; }

        public bool childForceExpandHeight { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Constraint
        {
            Flexible,
        }

        public Vector2 cellSize { get; set; }

        public Vector2 spacing { get; set; }

        public Constraint constraint { get; set; }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode
        {
            PreferredSize,
        }

        public FitMode verticalFit { get; set; }
    }

    public class RectMask2D : MonoBehaviour
    {
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor { get; set; }

        public Vector2 effectDistance { get; set; }
    }
}
