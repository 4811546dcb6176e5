// Stand-in for Unity's UnityEngine.UI (uGUI): graphics, selectables, buttons and layout components, without drawing or layout passes.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>Base of drawable UI elements; nothing is drawn here.</summary>
    [RequireComponent(typeof(RectTransform))]
    public abstract partial class Graphic : MonoBehaviour
    {
        public virtual Color color { get; set; } = Color.white;

        public virtual bool raycastTarget { get; set; } = true;

        public virtual Material material { get; set; }

        public RectTransform rectTransform => transform as RectTransform;

        public virtual void SetAllDirty()
        {
            SetMaterialDirty();
            SetVerticesDirty();
        }

        /// <summary>No renderer to refresh.</summary>
        public virtual void SetMaterialDirty()
        {
        }

        /// <summary>No mesh to rebuild.</summary>
        public virtual void SetVerticesDirty()
        {
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }

    /// <summary>A graphic that masks can clip.</summary>
    public abstract partial class MaskableGraphic : Graphic
    {
    }

    /// <summary>Shows a sprite.</summary>
    public partial class Image : MaskableGraphic
    {
        private float _fillAmount = 1f;

        public Sprite sprite { get; set; }

        public bool preserveAspect { get; set; }

        public Type type { get; set; }

        public float fillAmount
        {
            get => _fillAmount;
            set => _fillAmount = Mathf.Clamp01(value);
        }

        /// <summary>How the sprite fills the rect.</summary>
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled,
        }
    }

    /// <summary>Base of interactive controls.</summary>
    public partial class Selectable : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public Navigation navigation { get; set; } = new Navigation { mode = Navigation.Mode.Automatic };

        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;

        public Graphic targetGraphic { get; set; }

        public bool interactable { get; set; } = true;

        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }
    }

    /// <summary>A clickable button.</summary>
    public partial class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>The click event.</summary>
        public partial class ButtonClickedEvent : UnityEvent
        {
        }
    }

    /// <summary>How keyboard/gamepad focus moves between selectables.</summary>
    public partial struct Navigation
    {
        public Mode mode { get; set; }

        /// <summary>Navigation modes.</summary>
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4,
        }
    }

    /// <summary>The tint colours of a selectable's states.</summary>
    public partial struct ColorBlock
    {
        public Color normalColor { get; set; }

        public Color highlightedColor { get; set; }

        public Color pressedColor { get; set; }

        public Color selectedColor { get; set; }

        public Color disabledColor { get; set; }

        public float colorMultiplier { get; set; }

        public float fadeDuration { get; set; }

        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color(1f, 1f, 1f, 1f),
            highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
            selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
            disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5f),
            colorMultiplier = 1f,
            fadeDuration = 0.1f,
        };
    }

    /// <summary>Base of layout groups (no layout is computed here).</summary>
    public abstract partial class LayoutGroup : MonoBehaviour
    {
    }

    /// <summary>Lays children out in a row (not computed here).</summary>
    public partial class HorizontalLayoutGroup : LayoutGroup
    {
    }

    /// <summary>Lays children out in a column (not computed here).</summary>
    public partial class VerticalLayoutGroup : LayoutGroup
    {
    }

    /// <summary>Sizes a rect to its content (not computed here).</summary>
    public partial class ContentSizeFitter : MonoBehaviour
    {
    }

    /// <summary>Layout hints for a layout group (not computed here).</summary>
    public partial class LayoutElement : MonoBehaviour
    {
    }

    /// <summary>Layout rebuilds.</summary>
    public partial class LayoutRebuilder
    {
        /// <summary>Nothing to rebuild: the stand-in has no layout engine.</summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    /// <summary>Mesh data a graphic fills (empty here).</summary>
    public partial class VertexHelper
    {
        public void Clear()
        {
        }
    }
}
