/*
 * Adds a numeric quantity box, cloned from the vanilla search field, next to the craft button, and
 * splits the button's row between the two. Build records the button's world rectangle and original
 * layout. It also records the craft progress panel's layout, scale and per-text scales.
 * SetCraftMode then either lays out field, button and panel side by side (ApplyCompact) or puts
 * the saved layout back (RestoreVanilla). Typing, the arrow buttons and the end of an edit keep
 * the text to 1–3 digits, and typing and the arrows ask the GUI to refresh the recipe. Build must
 * run first; until it succeeds Value reads 1 and the setters do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Brimevel.TabSecret.Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Util = UnityEngine.Object;

namespace Brimevel.TabSecret.UI
{
    // Campo da quantidade a fabricar, clonado do campo de busca da aba vanilla
    // (TMP_InputField). No modo de craft ocupa a metade esquerda da área do botão
    // Build, e o botão fica com a parte direita.
    internal static class QuantityFieldView
    {
        /// <summary>
        /// Upper clamp for Value and SetValue; it matches the three-character limit set in Build.
        /// </summary>
        public const int MaxValue = 999;
        const float Gap = 4f;
        static InventoryGui _gui;
        static GameObject _root;
        static TMP_InputField _input;
        static RectTransform _button;
        static RectTransform _parent;
        const float HeightFactor = 0.7f;   // compacto em altura: cabe folgado na linha do Build

        static RectTransform _progressBar;

        // CraftProgressPanel traz a barra de progresso que enche enquanto o
        // personagem crafta; no modo compacto ela é encolhida para a área do botão
        // pelo FitProgress.
        static RectTransform _progress;
        /// <summary>
        /// World-space bottom-left and top-right corners of the craft button, captured once in
        /// Build; ApplyCompact always lays out from these, so repeated calls never compound on an
        /// already shrunk button.
        /// </summary>
        static Vector3 _worldMin, _worldMax;
        /// <summary>
        /// Original anchors, pivot and offsets of the button and of the progress panel; RectState
        /// holds no scale, so the panel's scale is kept separately in _progressScale.
        /// </summary>
        static RectState _buttonState, _progressState;
        static Sprite _triangleLeft, _triangleRight;
        static Vector3 _progressScale = Vector3.one;

        // Escala original de cada texto do painel de progresso, guardada na
        // construção: ao deformar o painel, o eixo x dos textos é corrigido para
        // que os caracteres mantenham a proporção.
        static readonly Dictionary<Transform, Vector3> _textScales = new Dictionary<Transform, Vector3>();

        /// <summary>
        /// True only while the clone exists and holds keyboard focus.
        /// </summary>
        public static bool IsFocused => _input != null && _input.isFocused;

        public static int Value
        {
            get
            {
                // Empty or non-numeric text reads as 1, and parsed numbers are clamped to 1–999,
                // so "0" also gives 1.
                if (_input == null || !int.TryParse(_input.text, out var value))
                {
                    return 1;
                }
                return Math.Max(1, Math.Min(MaxValue, value));
            }
        }

        public static void Reset() => SetValue(1);

        public static void SetValue(int value)
        {
            if (_input != null)
            {
                // Writes without notifying, so OnChanged and its recipe refresh do not run; a
                // caller that needs a refresh makes it itself, as Step does.
                _input.SetTextWithoutNotify(Math.Max(1, Math.Min(MaxValue, value)).ToString());
            }
        }

        public static void Build(InventoryGui gui)
        {
            var search = UiTemplates.SearchField;
            // Without the search template or the craft button nothing is built and _input stays
            // null, so Value stays 1 and SetValue does nothing.
            if (search == null || gui == null || gui.m_craftButton == null) return;

            _gui = gui;
            _button = gui.m_craftButton.transform as RectTransform;
            _parent = _button != null ? _button.parent as RectTransform : null;
            if (_parent == null) return;

            // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so indices 0
            // and 2 are the min and max corners.
            var corners = new Vector3[4];
            _button.GetWorldCorners(corners);
            _worldMin = corners[0];
            _worldMax = corners[2];

            // A geometria original do botão é gravada para o RestoreVanilla.
            _buttonState.Save(_button);
            _progress = Reflect.CraftProgressPanel(gui);
            // The panel is kept only if its parent is a RectTransform, because FitProgress
            // converts offsets through that parent; otherwise compact mode leaves the panel alone.
            if (_progress != null && _progress.parent as RectTransform != null)
            {
                _progressState.Save(_progress);
                _progressScale = _progress.localScale;
            }
            else
            {
                _progress = null;
            }

            // Escala original de cada texto do painel: não pode ser redescoberta depois de deformada.
            _textScales.Clear();
            if (_progress != null)
            {
                foreach (var t in _progress.GetComponentsInChildren<TMP_Text>(true))
                {
                    _textScales[t.transform] = t.transform.localScale;
                }
            }

            _progressBar = _progress != null ? Reflect.CraftProgressBar(gui) : null;
            // A bar outside the panel is dropped: FitProgress measures in the panel's local space
            // and moves only the panel, so an outside bar would not follow it.
            if (_progressBar != null && !_progressBar.IsChildOf(_progress))
            {
                _progressBar = null;
            }

            var go = Util.Instantiate<GameObject>(search.gameObject, _parent);
            go.name = "TabSecret_QuantityField";
            UiUtil.DestroyChild(go.transform, "SearchBarHint");
            go.SetActive(true);

            _input = go.GetComponent<TMP_InputField>();
            // Fresh event objects drop any listeners copied from the vanilla search field, so
            // typing here never reaches the game's own search.
            _input.onValueChanged = new TMP_InputField.OnChangeEvent();
            _input.onEndEdit = new TMP_InputField.SubmitEvent();
            _input.onEndEdit.AddListener(OnEndEdit);
            _input.contentType = TMP_InputField.ContentType.Standard;
            _input.characterValidation = TMP_InputField.CharacterValidation.None;
            // Per-character filtering happens in ValidateDigit; OnChanged still strips non-digits
            // from text that bypasses it, such as pasted text.
            _input.onValidateInput = ValidateDigit;
            _input.onValueChanged.AddListener(OnChanged);
            // Three characters cap any entry at 999, the same as MaxValue.
            _input.characterLimit = 3;
            _input.SetTextWithoutNotify("1");

            // O prefab de busca vem alinhado à esquerda: a quantidade fica centralizada.
            if (_input.textComponent != null) _input.textComponent.alignment = TextAlignmentOptions.Center;
            if (_input.placeholder is TMP_Text placeholder)
            {
                placeholder.text = "1";
                placeholder.alignment = TextAlignmentOptions.Center;
            }
            _root = go;

            // As setas têm espaço nas laterais, o texto não passa sob elas.
            if (_input.textViewport != null)
            {
                // An inset of 20 leaves room for each 14-wide arrow placed 4 from its edge, plus 2
                // of margin.
                _input.textViewport.offsetMin = new Vector2(20f, _input.textViewport.offsetMin.y);
                _input.textViewport.offsetMax = new Vector2(-20f, _input.textViewport.offsetMax.y);
            }

            AddArrow(go.transform, left: true, delta: -1);
            AddArrow(go.transform, left: false, delta: +1);

            UiUtil.NoNavigation(go);
            SfxCopier.Copy(UiTemplates.TabButton, go);
        }

        /// <summary>
        /// Needs a successful Build; on, it shows the field and compacts the row, off, it hides the
        /// field and restores the button and panel.
        /// </summary>
        public static void SetCraftMode(bool craft)
        {
            if (_root == null || _button == null) return;

            _root.SetActive(craft);
            if (craft)
            {
                ApplyCompact();
                return;
            }
            RestoreVanilla();
        }

        // Campo à esquerda, botão (e barra de progresso) à direita, ambos com a
        // altura reduzida e centrados na linha original do botão.
        static void ApplyCompact()
        {
            float width = _worldMax.x - _worldMin.x;
            // The button takes 40% of the row, at least 70 scaled units, but never more than half.
            // With a 200-wide row at scale 1 it gets min(100, max(70, 80)) = 80, the gap 4 and the
            // field 116; a 100-wide row gives min(50, max(70, 40)) = 50.
            float buttonWidth = Mathf.Min(width * 0.5f, Mathf.Max(70f * _button.lossyScale.x, width * 0.4f));
            float gap = Gap * _button.lossyScale.x;
            float fieldWidth = width - buttonWidth - gap;
            // Field and button share 70% of the original height, centred on the original row.
            float height = (_worldMax.y - _worldMin.y) * HeightFactor;
            float centerY = (_worldMax.y + _worldMin.y) * 0.5f;
            float bottom = centerY - height * 0.5f;
            float top = centerY + height * 0.5f;

            Place(_root.transform as RectTransform, _worldMin.x, bottom, _worldMin.x + fieldWidth, top);
            Place(_button, _worldMax.x - buttonWidth, bottom, _worldMax.x, top);
            if (_progress != null)
            {
                FitProgress(_worldMax.x - buttonWidth, bottom, _worldMax.x, top);
            }
        }

        static void RestoreVanilla()
        {
            _buttonState.Restore(_button);
            if (_progress != null)
            {
                _progressState.Restore(_progress);
                _progress.localScale = _progressScale;
                // A ratio of 1 gives each text back its saved x scale.
                ResetTexts(1f);
            }
        }

        // Encaixa o painel de progresso no retângulo de mundo dado, medindo a barra
        // (ou, sem ela, o conteúdo inteiro do painel) e escalando cada eixo à parte.
        static void FitProgress(float wx0, float wy0, float wx1, float wy1)
        {
            // Starting from the saved layout and scale makes each call measure the undeformed
            // panel, so repeated fits do not stack.
            _progressState.Restore(_progress);
            _progress.localScale = _progressScale;

            var corners = new Vector3[4];
            Vector2 min, max;
            if (_progressBar != null)
            {
                min = new Vector2(float.MaxValue, float.MaxValue);
                max = new Vector2(float.MinValue, float.MinValue);
                // Only the bar's corners count, so the bar itself, not the whole panel, fills the
                // target rectangle.
                Include(_progressBar, corners, ref min, ref max);
            }
            else
            {
                // Bounds start at the panel's own rect and grow to cover every descendant,
                // inactive ones included.
                min = _progress.rect.min;
                max = _progress.rect.max;
                foreach (var child in _progress.GetComponentsInChildren<RectTransform>(true))
                {
                    if (child != _progress) Include(child, corners, ref min, ref max);
                }
            }

            // Centre of the measured area relative to the panel's rect centre; this point, not the
            // rect centre, is moved onto the target centre below.
            var offset = (min + max) * 0.5f - _progress.rect.center;
            var lossy = new Vector2(_progress.lossyScale.x, _progress.lossyScale.y);
            float worldWidth = (max.x - min.x) * lossy.x;
            float worldHeight = (max.y - min.y) * lossy.y;
            // Separate factors per axis stretch the measured area exactly onto the target; the
            // 0.0001 floor avoids dividing by zero for an empty area.
            float scaleX = (wx1 - wx0) / Mathf.Max(worldWidth, 0.0001f);
            float scaleY = (wy1 - wy0) / Mathf.Max(worldHeight, 0.0001f);
            var size = _progress.rect.size;

            // Centre anchors and pivot make sizeDelta equal the rect size, so the panel keeps its
            // size while only its position is adjusted below.
            _progress.anchorMin = new Vector2(0.5f, 0.5f);
            _progress.anchorMax = new Vector2(0.5f, 0.5f);
            _progress.pivot = new Vector2(0.5f, 0.5f);
            _progress.sizeDelta = size;
            _progress.localScale = new Vector3(_progressScale.x * scaleX, _progressScale.y * scaleY, _progressScale.z);
            // Multiplying each text's x scale by scaleY/scaleX makes its net x stretch equal its y
            // stretch: with scaleX 2 and scaleY 0.5 the ratio 0.25 brings the net x stretch from 2
            // down to 0.5, so letters are not widened.
            ResetTexts(scaleY / Mathf.Max(scaleX, 0.0001f));

            var target = new Vector3((wx0 + wx1) * 0.5f, (wy0 + wy1) * 0.5f, _worldMin.z);
            // Measured after the scale change, so the offset point already reflects the new size;
            // the world difference is turned into parent space because anchoredPosition is in
            // parent units.
            var current = _progress.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            var delta = _progress.parent.InverseTransformVector(target - current);
            _progress.anchoredPosition += new Vector2(delta.x, delta.y);
        }

        static void ResetTexts(float ratio)
        {
            foreach (var pair in _textScales)
            {
                // Skips texts destroyed since Build.
                if (pair.Key == null) continue;
                pair.Key.localScale = new Vector3(pair.Value.x * ratio, pair.Value.y, pair.Value.z);
            }
        }

        static void Include(RectTransform child, Vector3[] corners, ref Vector2 min, ref Vector2 max)
        {
            // Converts the child's four world corners into the panel's local space and grows min
            // and max to cover them; the caller's corners array is reused for every child.
            child.GetWorldCorners(corners);
            for (var i = 0; i < 4; i++)
            {
                var local = _progress.InverseTransformPoint(corners[i]);
                min = Vector2.Min(min, local);
                max = Vector2.Max(max, local);
            }
        }

        // Posiciona o RectTransform sobre um retângulo dado em coordenadas de mundo.
        static void Place(RectTransform rect, float wx0, float wy0, float wx1, float wy1)
        {
            var parent = (RectTransform)rect.parent;
            // Needs a RectTransform parent; both world corners become parent-local points at the
            // button's depth.
            var min = parent.InverseTransformPoint(new Vector3(wx0, wy0, _worldMin.z));
            var max = parent.InverseTransformPoint(new Vector3(wx1, wy1, _worldMin.z));
            rect.anchorMin = new Vector2(0.5f, 0.5f);
            rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(max.x - min.x, max.y - min.y);
            // With centre anchors the anchored position is measured from the parent rect's centre,
            // so subtracting it puts the rect's centre midway between the two points.
            rect.anchoredPosition = new Vector2((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f) - parent.rect.center;
        }

        static void OnChanged(string text)
        {
            try
            {
                var digits = DigitsOnly(text);
                // Rewritten without notifying, so stripping does not re-enter this handler.
                if (digits != text) _input.SetTextWithoutNotify(digits);
                // Any change, an empty field included, refreshes the recipe; a failure is logged
                // once under a single key rather than on every keystroke.
                Reflect.RefreshRecipe(_gui);
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce("quantity-refresh", "Recipe refresh failed: " + e);
            }
        }

        static char ValidateDigit(string text, int charIndex, char addedChar)
        {
            // Returning '\0' makes TMP_InputField reject the typed character.
            if (addedChar < '0' || addedChar > '9') return '\0';
            return addedChar;
        }

        // Filtra o que a validação por caractere não pega, como texto colado.
        static string DigitsOnly(string text)
        {
            // Null or empty text is returned unchanged; "1a2" becomes "12".
            if (string.IsNullOrEmpty(text)) return text;

            var sb = new StringBuilder(text.Length);
            foreach (var c in text)
            {
                if (c >= '0' && c <= '9') sb.Append(c);
            }
            return sb.ToString();
        }

        static void AddArrow(Transform parent, bool left, int delta)
        {
            var go = new GameObject(left ? "TabSecret_QtyDown" : "TabSecret_QtyUp", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent, false);

            var rt = (RectTransform)go.transform;
            // The arrow hugs the left or right edge, spans the middle 60% of the field's height
            // and sits 4 units in from the edge.
            rt.anchorMin = new Vector2(left ? 0f : 1f, 0.2f);
            rt.anchorMax = new Vector2(left ? 0f : 1f, 0.8f);
            rt.pivot = new Vector2(left ? 0f : 1f, 0.5f);
            rt.sizeDelta = new Vector2(14f, 0f);
            rt.anchoredPosition = new Vector2(left ? 4f : -4f, 0f);

            var image = go.GetComponent<Image>();
            image.sprite = Triangle(left);
            image.preserveAspect = true;
            image.raycastTarget = true;

            var button = go.GetComponent<Button>();
            button.targetGraphic = image;
            var colors = ColorBlock.defaultColorBlock;
            colors.normalColor = new Color(1f, 1f, 1f, 0.85f);
            colors.highlightedColor = Color.white;
            colors.pressedColor = new Color(0.75f, 0.75f, 0.75f, 1f);
            colors.selectedColor = colors.normalColor;
            button.colors = colors;
            button.navigation = new Navigation { mode = Navigation.Mode.None };
            // Each button's lambda captures its own delta, -1 or +1.
            button.onClick.AddListener(() => Step(delta));

            SfxCopier.Copy(UiTemplates.TabButton, go);
        }

        static void Step(int delta)
        {
            // SetValue clamps, so stepping down from 1 stays at 1 and up from 999 stays at 999;
            // since it does not notify, the recipe is refreshed explicitly.
            SetValue(Value + delta);
            Reflect.RefreshRecipe(_gui);
        }

        // Triângulo branco 32x32 gerado em código, com borda suavizada; um por
        // direção, criado na primeira vez.
        static Sprite Triangle(bool left)
        {
            var cached = left ? _triangleLeft : _triangleRight;
            if (cached != null) return cached;

            var pixels = new Color32[32 * 32];
            for (var y = 0; y < 32; y++)
            {
                for (var x = 0; x < 32; x++)
                {
                    // s runs along the pointing direction and is mirrored for the left arrow, so
                    // its tip sits at x 4 instead of x 27.
                    float s = left ? 31 - x : x;
                    // The first factor draws the slanted edges: half-height shrinks linearly from
                    // 12.5 at s 6 to 0 at s 27, minus the row's distance from centre 15.5, with a
                    // half-pixel ramp for smoothing; the other two fade the base near s 5.5 and
                    // cut past 27.5. At s 6, row 15, the factors are 1, 0.5 and 1, giving alpha
                    // 0.5.
                    float alpha = Mathf.Clamp01(12.5f * (27f - s) / 21f - Mathf.Abs(y - 15.5f) + 0.5f)
                        * Mathf.Clamp01(s - 5.5f)
                        * Mathf.Clamp01(27.5f - s);
                    pixels[y * 32 + x] = new Color32(255, 255, 255, (byte)Mathf.RoundToInt(alpha * 255f));
                }
            }

            var texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
            texture.wrapMode = TextureWrapMode.Clamp;
            texture.filterMode = FilterMode.Bilinear;
            texture.SetPixels32(pixels);
            texture.Apply();

            // Whole 32x32 texture with a centre pivot; preserveAspect on the Image keeps it
            // undistorted inside the 14-wide arrow.
            var sprite = Sprite.Create(texture, new Rect(0f, 0f, 32f, 32f), new Vector2(0.5f, 0.5f), 100f);
            if (left) _triangleLeft = sprite;
            else _triangleRight = sprite;
            return sprite;
        }

        static void OnEndEdit(string text)
        {
            // Rewrites the text as the clamped value, so an empty or "0" entry shows "1"; being
            // silent, it triggers no recipe refresh.
            SetValue(Value);
        }

        /// <summary>
        /// Layout fields that together fix a RectTransform's position and size relative to its
        /// parent; scale and rotation are not included.
        /// </summary>
        struct RectState
        {
            public Vector2 AnchorMin;
            public Vector2 AnchorMax;
            public Vector2 Pivot;
            public Vector2 OffsetMin;
            public Vector2 OffsetMax;

            public void Save(RectTransform r)
            {
                AnchorMin = r.anchorMin;
                AnchorMax = r.anchorMax;
                Pivot = r.pivot;
                OffsetMin = r.offsetMin;
                OffsetMax = r.offsetMax;
            }

            public void Restore(RectTransform r)
            {
                r.anchorMin = AnchorMin;
                r.anchorMax = AnchorMax;
                r.pivot = Pivot;
                r.offsetMin = OffsetMin;
                r.offsetMax = OffsetMax;
            }
        }
    }
}
