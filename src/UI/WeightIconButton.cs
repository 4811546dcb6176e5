using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// Hover shakes the heaviness icon and a left click runs OnClick. The icon's pieces are looked
    /// for lazily, only while the pointer is over this rect.
    /// </summary>
    internal sealed class WeightIconButton : MonoBehaviour
    {
        public System.Action OnClick;
        public Camera Camera;
        public System.Collections.Generic.List<Transform> Pieces;
        public InventoryGui Gui;
        public float MaxWidth;

        private int _collectTries;
        private bool _shaking;
        private Vector3[] _basePositions;
        private System.Collections.Generic.List<Vector3> _childBases;

        private void Update()
        {
            bool over = false;
            if (InventoryGui.IsVisible())
            {
                Vector3 pointer = ZInput.pointerPosition;
                over = RectTransformUtility.RectangleContainsScreenPoint(
                    (RectTransform)transform, new Vector2(pointer.x, pointer.y), Camera);
            }

            // The click is handled before any piece lookup, so the sort still works when no
            // indicator piece is ever found.
            if (over && ZInput.GetMouseButtonDown(0) && OnClick != null) OnClick();

            // At most three lookups, and every call counts, even one that returns early on a null
            // Gui or finds nothing. After that the button still clicks but never shakes.
            if (over && (Pieces == null || Pieces.Count == 0) && _collectTries < 3)
                CollectPieces(new Vector2(ZInput.pointerPosition.x, ZInput.pointerPosition.y));

            if (over) Shake();
            else if (_shaking) StopShake();
        }

        // The heaviness indicator is a Graphic pile on the weight readout. It is
        // found under the cursor through the graphic's own rect, never by a name
        // resolved once. Pieces whose name contains "weight" are preferred; otherwise
        // every piece under the cursor that is not a background is taken.
        private void CollectPieces(Vector2 pointer)
        {
            _collectTries++;
            if (Gui == null) return;

            System.Collections.Generic.List<Transform> parts =
                new System.Collections.Generic.List<Transform>();
            Vector3[] corners = new Vector3[4];
            var named = new System.Collections.Generic.List<Transform>();
            // Passing false skips inactive graphics, so hidden parts of the readout are never
            // picked.
            foreach (Graphic g in Gui.GetComponentsInChildren<Graphic>(false))
            {
                if (g == null || g is TMP_Text || g is NonDrawingGraphic) continue;
                if (g.name.StartsWith("TabSecret")) continue; // our own widgets
                RectTransform rect = g.rectTransform;
                if (!RectTransformUtility.RectangleContainsScreenPoint(rect, pointer, Camera)) continue;
                rect.GetWorldCorners(corners);
                float width = corners[2].x - corners[0].x;
                // Width is in world units from the corners, so MaxWidth must be given in the same
                // units. Zero or negative widths are dropped.
                if (width <= 0f || width > MaxWidth) continue; // panel-sized pieces are backgrounds
                string key = g.name.ToLowerInvariant();
                if (key.Contains("weight")) named.Add(g.transform);
                else if (!IsBackground(key)) parts.Add(g.transform);
            }
            // Pieces named "weight" replace the other candidates instead of joining them.
            if (named.Count > 0) parts = named;
            // Leaving Pieces unset lets the next hover try again, within the three-try limit.
            if (parts.Count == 0) return;
            Pieces = parts;
        }

        private static bool IsBackground(string key)
        {
            string[] backgrounds = { "bkg", "background", "darken", "button", "panel", "frame",
                "outline", "highlight", "selected", "armor", "shield" };
            for (int i = 0; i < backgrounds.Length; i++)
                if (key.Contains(backgrounds[i])) return true;
            return false;
        }

        // Vibration of the indicator: its pieces are translated every frame during
        // the pointer hover. The base positions are captured when the hover starts
        // and restored when it ends; only the offset is added to them.
        private void Shake()
        {
            if (Pieces == null || Pieces.Count == 0) return;
            if (!_shaking)
            {
                _shaking = true;
                _basePositions = new Vector3[Pieces.Count];
                _childBases = new System.Collections.Generic.List<Vector3>();
                for (int i = 0; i < Pieces.Count; i++)
                {
                    // A null piece keeps a zero slot so that _basePositions stays index-aligned
                    // with Pieces.
                    _basePositions[i] = Pieces[i] != null ? Pieces[i].localPosition : Vector3.zero;
                    if (Pieces[i] == null) continue;
                    for (int c = 0; c < Pieces[i].childCount; c++)
                        _childBases.Add(Pieces[i].GetChild(c).localPosition);
                }
            }

            // The offset swings between -0.8 and +0.8 local units with a period of about 2π/35 ≈
            // 0.18 s. Unscaled time keeps it moving while the game's time scale is zero.
            float offset = Mathf.Sin(Time.unscaledTime * 35f) * 0.8f;
            int child = 0;
            for (int i = 0; i < Pieces.Count; i++)
            {
                if (Pieces[i] == null) continue;
                Pieces[i].localPosition = _basePositions[i] + new Vector3(offset, 0f, 0f);
                // Children are shifted back against their parent's own scale so that
                // they stay in place while the parent moves.
                float scale = Mathf.Max(0.0001f, Pieces[i].localScale.x);
                // _childBases is one flat list in piece-then-child order. The running child index
                // must walk the same order as the capture, and the bound stops it if children were
                // added since.
                for (int c = 0; c < Pieces[i].childCount && child < _childBases.Count; c++, child++)
                    Pieces[i].GetChild(c).localPosition =
                        _childBases[child] - new Vector3(offset / scale, 0f, 0f);
            }
        }

        private void StopShake()
        {
            _shaking = false;
            // If no shake ever captured bases, this only clears the flag.
            if (Pieces == null || _basePositions == null || _childBases == null) return;
            int child = 0;
            for (int i = 0; i < Pieces.Count && i < _basePositions.Length; i++)
            {
                if (Pieces[i] == null) continue;
                Pieces[i].localPosition = _basePositions[i];
                for (int c = 0; c < Pieces[i].childCount && child < _childBases.Count; c++, child++)
                    Pieces[i].GetChild(c).localPosition = _childBases[child];
            }
        }

        private void OnDisable()
        {
            // Without this, a disable during hover would leave the pieces displaced.
            if (_shaking) StopShake();
        }
    }
}
