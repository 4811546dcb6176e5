// Stand-in for Unity's built-in UI components in UnityEngine (Canvas, CanvasGroup) plus Camera and Animator; nothing is rendered.
namespace UnityEngine
{
    /// <summary>How a canvas is drawn.</summary>
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace,
    }

    /// <summary>Root of UI drawing. A root overlay canvas covers the screen: world = screen coordinates.</summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed partial class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        /// <summary>The top-most canvas among this one and its parents.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas canvas = t.GetComponent<Canvas>();
                    if (canvas != null)
                    {
                        root = canvas;
                    }
                }
                return root;
            }
        }

        // The engine drives a root overlay canvas's rect to the screen.
        private void Awake()
        {
            if (transform.parent == null && renderMode == RenderMode.ScreenSpaceOverlay)
            {
                var rect = (RectTransform)transform;
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.zero;
                rect.pivot = new Vector2(0.5f, 0.5f);
                rect.sizeDelta = new Vector2(Screen.width, Screen.height);
                rect.anchoredPosition = rect.sizeDelta * 0.5f;
            }
        }
    }

    /// <summary>Alpha and raycast settings for a UI subtree.</summary>
    public sealed partial class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;

        public bool blocksRaycasts { get; set; } = true;

        public bool interactable { get; set; } = true;
    }

    /// <summary>A camera (nothing is rendered).</summary>
    public sealed partial class Camera : Behaviour
    {
    }

    /// <summary>An animation player (no animation runs).</summary>
    public partial class Animator : Behaviour
    {
    }
}
