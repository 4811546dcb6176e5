using System;
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Lang;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// Delete-key hint at the inventory grid. With the option enabled it adds a LeftAlt + Delete
    /// action hint, styled like vanilla's, to the inventory hint rows. The hint rows fade in and
    /// out with the inventory.
    ///
    /// The hint is a clone of a vanilla hint panel (drop first, then split), with vanilla scripts
    /// stripped and its texts replaced. It is rebuilt when the language changes.
    /// </summary>
    internal static class DeleteKeyHint
    {
        /// <summary>Names that mean a pad hint.</summary>
        private static readonly string[] _skipNames = { "gamepad", "joy", "controller", "pad", "touch" };

        /// <summary>Fade out duration.</summary>
        private const float FadeSeconds = 0.15f;

        /// <summary>Fade in duration.</summary>
        private const float FadeInSeconds = 0.1f;

        /// <summary>LateUpdate ticks of layout rebuilds after the inventory opens, before the rows fade in.</summary>
        private const int SettleFrames = 3;

        /// <summary>Vanilla inventory hint rows.</summary>
        private static readonly List<Row> _rows = new List<Row>();

        /// <summary>Hint clones with their source and parent and state.</summary>
        private static readonly List<Entry> _entries = new List<Entry>();

        /// <summary>Row copies kept alive during fade out.</summary>
        private static readonly List<CanvasGroup> _ghosts = new List<CanvasGroup>();

        private static GameObject _driver;
        private static bool _created;
        private static bool _hinted;
        private static float _fadeStart = -1f;
        private static float _fadeInStart = -1f;
        private static bool _wasVisible;
        private static int _settleFrames;

        /// <summary>
        /// Finds vanilla's hint rows again when they were destroyed, then updates the hint clones.
        /// </summary>
        public static void Ensure()
        {
            try
            {
                // The + runs both RemoveAll calls even when the first one removes something, so
                // both lists are pruned in one pass. Any removal forces a new Create.
                if (_entries.RemoveAll(e => e.Source == null || e.Container == null) +
                    _rows.RemoveAll(r => r.Go == null) > 0)
                {
                    _created = false;
                }

                if (!_created || (TabSecretSettings.AltTrash.Value && !_hinted))
                {
                    // The option value at this moment decides whether hint entries are made. Rows
                    // are tracked either way, so they fade even with the option off. Turning the
                    // option on later runs Create again to make the entries.
                    Create(TabSecretSettings.AltTrash.Value);
                }

                // Runs even when Create found no KeyHints. In that case _created stays false and
                // the lookup is retried on the next call.
                UpdateEntries();
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce("keyhint", "Delete key hint failed: " + e);
            }
        }

        /// <summary>
        /// LateUpdate ticks: fades the hint rows with the inventory and keeps the clones up to date.
        /// </summary>
        public static void LateTick()
        {
            // Nothing to animate until Create has found at least one inventory row.
            if (_rows.Count == 0)
            {
                return;
            }

            try
            {
                bool visible = InventoryGui.IsVisible();
                // Only an edge starts a show or hide. Create seeds _wasVisible with the current
                // state, so an inventory already open at creation gets no settle or fade in.
                if (visible != _wasVisible)
                {
                    _wasVisible = visible;
                    if (visible)
                    {
                        OnShown();
                    }
                    else
                    {
                        OnHidden();
                    }
                }

                if (visible)
                {
                    Settle();
                    UpdateEntries();
                }
                else
                {
                    Fade();
                }
            }
            catch (Exception e)
            {
                ModLog.ErrorOnce("keyhint-tick", "Delete key hint update failed: " + e);
            }
        }

        /// <summary>
        /// Show: drop any fade out ghosts, hide the real rows until the new layout has settled.
        /// </summary>
        private static void OnShown()
        {
            // Reopening during a fade out drops the ghosts at once instead of letting them finish.
            _fadeStart = -1f;
            ClearGhosts();

            _settleFrames = SettleFrames;
            _fadeInStart = -1f;
            foreach (Row row in _rows)
            {
                if (row.Group != null)
                {
                    // Rows stay invisible while their layout is rebuilt over the next SettleFrames
                    // ticks, so they are not seen jumping into place.
                    row.Group.alpha = 0f;
                }
            }
        }

        /// <summary>Rows settle and fade in: rebuild the layout for a few frames, then fade the rows in.</summary>
        private static void Settle()
        {
            if (_settleFrames > 0)
            {
                foreach (Row row in _rows)
                {
                    if (row.Go != null && row.Go.activeInHierarchy && row.Go.transform is RectTransform rt)
                    {
                        LayoutRebuilder.ForceRebuildLayoutImmediate(rt);
                    }
                }

                // On the tick the counter reaches zero the fade in clock starts. This tick
                // returns, so the alpha ramp begins on the next one.
                _settleFrames--;
                if (_settleFrames == 0)
                {
                    _fadeInStart = Time.unscaledTime;
                }
                return;
            }

            if (_fadeInStart < 0f)
            {
                return;
            }

            // Unscaled time keeps the fade running while the game's time scale is changed. With
            // FadeInSeconds 0.1, at 0.05 s a is 0.5, and a row with OriginalAlpha 0.8 gets 0.4.
            float a = Mathf.Clamp01((Time.unscaledTime - _fadeInStart) / FadeInSeconds);
            foreach (Row row in _rows)
            {
                if (row.Group != null)
                {
                    row.Group.alpha = row.OriginalAlpha * a;
                }
            }

            if (a >= 1f)
            {
                // The fade in is done and rows are left at their OriginalAlpha.
                _fadeInStart = -1f;
            }
        }

        /// <summary>
        /// Hide: keep a faded copy of visible rows during the fade out.
        /// </summary>
        private static void OnHidden()
        {
            _fadeStart = Time.unscaledTime;
            // A pending settle or fade in is cancelled, so Settle cannot raise the rows again
            // after the hide.
            _settleFrames = 0;
            _fadeInStart = -1f;
            foreach (Row row in _rows)
            {
                if (row.Go == null)
                {
                    continue;
                }

                // Only rows that are actually drawn get a ghost. A row still held at 0 during
                // settle, or low in its fade in, just disappears.
                if (row.Go.activeInHierarchy && row.Group != null && row.Group.alpha > 0.5f)
                {
                    CreateGhost(row);
                }

                if (row.Group != null)
                {
                    // The live row is hidden at once and only the ghost animates.
                    row.Group.alpha = 0f;
                }
            }
        }

        /// <summary>Run the fade animation for the ghost rows.</summary>
        private static void Fade()
        {
            if (_fadeStart < 0f)
            {
                return;
            }

            // With FadeSeconds 0.15, at 0.075 s t is 0.5 and the ghosts are at alpha 0.5.
            float t = Mathf.Clamp01((Time.unscaledTime - _fadeStart) / FadeSeconds);
            float a = 1f - t;

            foreach (CanvasGroup g in _ghosts)
            {
                if (g != null)
                {
                    g.alpha = a;
                }
            }

            if (t >= 1f)
            {
                _fadeStart = -1f;
                ClearGhosts();
            }
        }

        /// <summary>Destroy the fade out ghost rows.</summary>
        private static void ClearGhosts()
        {
            foreach (CanvasGroup g in _ghosts)
            {
                if (g != null)
                {
                    UnityEngine.Object.Destroy(g.gameObject);
                }
            }
            // Destroy takes effect at the end of the frame, but the list is emptied now so no
            // ghost is faded again.
            _ghosts.Clear();
        }

        /// <summary>
        /// Fade out copy of the row. The live row is hidden at once.
        /// </summary>
        private static void CreateGhost(Row row)
        {
            Transform parent = row.Go.transform.parent;
            if (parent == null)
            {
                return;
            }

            // scripts and layout components are stripped while the copy is still inactive,
            // only then the copy is reparented and activated. Animators go too
            GameObject holder = new GameObject("TabSecret_GhostHolder");
            // The copy is created under an inactive holder, so none of its scripts get Awake or
            // OnEnable before they are stripped.
            holder.SetActive(false);
            GameObject go = UnityEngine.Object.Instantiate(row.Go, holder.transform, false);
            go.name = "TabSecret_HintGhost";
            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (b == null)
                {
                    continue;
                }

                Type t = b.GetType();
                // Scripts declared without a namespace are removed. So are layout components and
                // Selectables, which keeps the copy at the sizes it was cloned with and leaves it
                // inert. DestroyImmediate is needed because a deferred Destroy would still let
                // them wake on activation below.
                if (t.Namespace == null ||
                    b is LayoutGroup || b is ContentSizeFitter || b is LayoutElement || b is Selectable)
                {
                    UnityEngine.Object.DestroyImmediate(b);
                }
            }
            foreach (Animator a in go.GetComponentsInChildren<Animator>(true))
            {
                UnityEngine.Object.DestroyImmediate(a);
            }

            // With worldPositionStays false the copy keeps the row's local position, rotation and
            // scale under the same parent, so it sits where the row was.
            go.transform.SetParent(parent, false);
            UnityEngine.Object.Destroy(holder);

            CanvasGroup g = go.GetComponent<CanvasGroup>() ?? go.AddComponent<CanvasGroup>();
            g.alpha = 1f;
            // The ghost must not catch clicks meant for whatever is under it.
            g.blocksRaycasts = false;
            g.interactable = false;
            go.SetActive(true);
            // Last sibling so it draws above the live rows.
            go.transform.SetAsLastSibling();
            _ghosts.Add(g);
        }

        /// <summary>Hint clones: show or hide with the option, rebuild on a language change, fix fonts once settled.</summary>
        private static void UpdateEntries()
        {
            bool addHint = TabSecretSettings.AltTrash.Value;
            // Without a Localization instance the language is taken as empty.
            string lang = Localization.instance != null ? Localization.instance.GetSelectedLanguage() : "";

            foreach (Entry entry in _entries)
            {
                if (entry.Source == null || entry.Failed)
                {
                    continue;
                }

                if (entry.Clone != null && entry.Clone.activeSelf != addHint)
                {
                    entry.Clone.SetActive(addHint);
                }

                if (addHint)
                {
                    // A language change since the clone was built replaces it, so its texts are
                    // localized again.
                    if (entry.Clone != null && entry.Language != lang)
                    {
                        UnityEngine.Object.Destroy(entry.Clone);
                        entry.Clone = null;
                    }
                    if (entry.Clone == null)
                    {
                        // Build may fail and set Failed, leaving Clone null. That entry is skipped
                        // from then on.
                        Build(entry);
                        entry.Language = lang;
                        entry.ActiveFrames = 0;
                        entry.FontsChecked = false;
                    }
                    // ActiveFrames only advances on calls where the clone is active in the
                    // hierarchy, so time with the inventory closed does not count. Fonts are
                    // checked once, on the third such call.
                    if (entry.Clone != null && entry.Clone.activeInHierarchy && !entry.FontsChecked && ++entry.ActiveFrames >= SettleFrames)
                    {
                        entry.FontsChecked = true;
                        FixFonts(entry);
                    }
                }
            }
        }

        /// <summary>
        /// Find vanilla's inventory hint rows and hint sources by reflection.
        /// Runs again after every reset.
        /// </summary>
        /// <param name="addHint">Whether to add the delete hint clone.</param>
        private static void Create(bool addHint)
        {
            KeyHints hints = FindHints();
            // No live KeyHints yet: _created stays false so Ensure tries again.
            if (hints == null)
            {
                return;
            }

            _created = true;
            _hinted = addHint;
            _wasVisible = InventoryGui.IsVisible();
            // The driver is made once and survives scene loads. A reset only re-finds rows and
            // sources.
            if (_driver == null)
            {
                _driver = new GameObject("TabSecret_HintDriver");
                UnityEngine.Object.DontDestroyOnLoad(_driver);
                _driver.AddComponent<HintDriver>();
            }

            FieldInfo[] fields = typeof(KeyHints).GetFields(
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

            foreach (FieldInfo field in fields)
            {
                if (field.FieldType != typeof(GameObject))
                {
                    continue;
                }

                string fieldName = field.Name.ToLowerInvariant();
                // Only GameObject fields whose name contains "inventory" are used.
                if (!fieldName.Contains("inventory"))
                {
                    continue; // other containers keep their hints untouched
                }

                var container = field.GetValue(hints) as GameObject;
                if (container == null)
                {
                    continue;
                }

                // Rows are deduplicated by object so a repeat Create does not track a row twice.
                if (!_rows.Exists(r => r.Go == container))
                {
                    CanvasGroup group = container.GetComponent<CanvasGroup>();
                    if (group == null)
                    {
                        group = container.AddComponent<CanvasGroup>();
                    }
                    // An alpha of 0.01 or less is recorded as 1, so the fade in cannot end on an
                    // invisible row.
                    _rows.Add(new Row { Go = container, Group = group, OriginalAlpha = group.alpha > 0.01f ? group.alpha : 1f });
                }

                if (!addHint)
                {
                    continue; // hint option off, but rows still fade
                }

                if (fieldName.Contains("controller") || fieldName.Contains("gamepad")
                    || fieldName.Contains("pad"))
                {
                    continue; // no hint on pad rows
                }

                var found = new List<Transform>();
                FindSources(container.transform, found);
                Transform source = ChooseSource(found);

                // A source equal to the container would clone the whole hint area, so it is
                // rejected like a missing one.
                if (source == null || source == container.transform)
                {
                    ModLog.Warn("Delete key hint: no single hint found to clone in " + field.Name);
                    continue;
                }

                _entries.Add(new Entry { Source = source, Container = container.transform });
            }
        }

        /// <summary>LeftAlt key text.</summary>
        private static string KeyName()
        {
            return Loc.T("$brimevel_tabsecret_ui_key_leftalt");
        }

        /// <summary>
        /// The live KeyHints instance, a scene object rather than a prefab asset.
        /// </summary>
        private static KeyHints FindHints()
        {
            foreach (KeyHints h in Resources.FindObjectsOfTypeAll<KeyHints>())
            {
                if (h != null && h.gameObject.scene.IsValid())
                {
                    return h;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds hint sources, deepest first. A parent is only taken when none of its children was.
        /// </summary>
        private static void FindSources(Transform node, List<Transform> found)
        {
            // A subtree with fewer than three texts cannot hold a key hint, and neither can any of
            // its children, so the whole subtree is pruned.
            if (node.GetComponentsInChildren<TMP_Text>(true).Length < 3)
            {
                return; // too few texts for a key hint
            }

            bool anyChild = false;
            for (int i = 0; i < node.childCount; i++)
            {
                Transform child = node.GetChild(i);
                // Skips this mod's own clones and ghosts so a repeat Create never picks them as
                // sources.
                if (child.name.StartsWith("TabSecret"))
                {
                    continue; // ignore our own objects
                }

                int before = found.Count;
                FindSources(child, found);
                if (found.Count > before)
                {
                    anyChild = true;
                }
            }

            // A parent is not taken when any of its descendants was, so the deepest match wins.
            if (anyChild)
            {
                return;
            }

            // Only the node's own name is checked. Children of a pad-named node were already
            // searched above.
            string n = node.name.ToLowerInvariant();
            foreach (string skip in _skipNames)
            {
                if (n.Contains(skip))
                {
                    return; // pad hint
                }
            }

            // Nodes with three or four texts qualify. Anything with more is never taken itself.
            if (node.GetComponentsInChildren<TMP_Text>(true).Length <= 4)
            {
                found.Add(node); // simple enough to use whole
            }
        }

        /// <summary>
        /// Find the source that gives a natural clone: vanilla drop, then split, else the last one.
        /// </summary>
        private static Transform ChooseSource(List<Transform> found)
        {
            // "drop" is preferred over "split" across all candidates. Without either, the last one
            // found in depth-first order is used. An empty list gives null.
            foreach (string keyword in new[] { "drop", "split" })
            {
                foreach (Transform t in found)
                {
                    if (t.name.ToLowerInvariant().Contains(keyword))
                    {
                        return t;
                    }
                }
            }

            return found.Count > 0 ? found[found.Count - 1] : null;
        }

        /// <summary>
        /// Create the delete hint clone from a source hint panel: the key before "+" becomes LeftAlt,
        /// the first other text becomes the action.
        /// </summary>
        private static void Build(Entry entry)
        {
            // The clone is created as a sibling of the source in the same hint row.
            GameObject go = UnityEngine.Object.Instantiate(entry.Source.gameObject, entry.Source.parent, false);
            go.name = "TabSecret_DeleteHint";
            go.SetActive(true);

            foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(true))
            {
                // Here the clone is already active, so its scripts have run Awake and OnEnable
                // before they are removed.
                if (b != null && b.GetType().Namespace == null)
                {
                    UnityEngine.Object.DestroyImmediate(b);
                }
            }

            // First child, so the delete hint comes before the other hints in the row.
            go.transform.SetSiblingIndex(0);

            TMP_Text[] texts = go.GetComponentsInChildren<TMP_Text>(true);
            int plus = -1;
            // With several "+" texts the last one counts, since the loop does not stop.
            for (int i = 0; i < texts.Length; i++)
            {
                if (texts[i].text.Trim() == "+")
                {
                    plus = i;
                }
            }

            // The check needs a text before "+", one after it, and at least four texts so one is
            // left for the action. For example, with [key, +, key2, label], plus is 1, the key is
            // 0, the text after "+" is 2 and the action is 3.
            if (plus < 1 || plus + 1 >= texts.Length || texts.Length < 4)
            {
                ModLog.Warn("Delete key hint: unexpected structure of " + entry.Source.name
                            + " (texts " + texts.Length + ", plus " + plus + ")");
                UnityEngine.Object.Destroy(go);
                entry.Failed = true;
                return;
            }

            int keyCell = plus - 1;
            int deleteCell = plus + 1;

            // Given the check above, a free index always exists, so action is never -1 below.
            int action = -1;
            for (int i = 0; i < texts.Length; i++)
            {
                if (i != keyCell && i != deleteCell && i != plus)
                {
                    action = i;
                    break;
                }
            }

            texts[action].text = Loc.T("$brimevel_tabsecret_ui_hint_delete");
            // The text after "+" keeps the source's text.
            texts[keyCell].text = KeyName();
            entry.Clone = go;
        }

        /// <summary>
        /// Gives texts of the clone that draw no glyphs the font of its "Text" element.
        /// Done once, after the clone has been active for a few frames.
        /// </summary>
        private static void FixFonts(Entry entry)
        {
            TMP_Text[] texts = entry.Clone.GetComponentsInChildren<TMP_Text>(true);
            TMP_Text reference = null;
            foreach (TMP_Text t in texts)
            {
                // If several texts are named "Text", the last one is the reference.
                if (t.name == "Text")
                {
                    reference = t;
                }
            }
            if (reference == null)
            {
                return;
            }

            bool changed = false;
            foreach (TMP_Text t in texts)
            {
                // The reference, the "+" and any text that draws at least one glyph keep their
                // font.
                if (t == reference || t.text.Trim() == "+" || !BlankGlyphs(t))
                {
                    continue;
                }
                t.font = reference.font;
                t.fontSharedMaterial = reference.fontSharedMaterial;
                t.ForceMeshUpdate();
                changed = true;
            }
            // New glyphs change text widths, so the row holding the clone is laid out again.
            if (changed && entry.Clone.transform.parent is RectTransform rebuild)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(rebuild);
            }
        }

        /// <summary>
        /// Text has characters but none of them is drawn.
        /// </summary>
        private static bool BlankGlyphs(TMP_Text text)
        {
            if (string.IsNullOrWhiteSpace(text.text))
            {
                return false;
            }
            // The mesh is regenerated so textInfo matches the current text and font before it is
            // read.
            text.ForceMeshUpdate();
            TMP_TextInfo info = text.textInfo;
            if (info == null || info.characterCount == 0)
            {
                return false;
            }
            for (int i = 0; i < info.characterCount; i++)
            {
                if (info.characterInfo[i].isVisible)
                {
                    return false;
                }
            }
            // Every character is invisible, as happens when the font has no glyphs for them.
            return true;
        }

        /// <summary>A vanilla hint row with its fade group.</summary>
        private sealed class Row
        {
            public GameObject Go;
            public CanvasGroup Group;
            public float OriginalAlpha = 1f;
        }

        /// <summary>A hint clone with its source, parent and state.</summary>
        private sealed class Entry
        {
            public GameObject Clone;
            public Transform Source;
            public Transform Container;
            public string Language;
            public int ActiveFrames;
            public bool FontsChecked;
            public bool Failed;
        }
    }

    /// <summary>Behaviour driver for the LateTick.</summary>
    internal sealed class HintDriver : MonoBehaviour
    {
        private void LateUpdate()
        {
            // Runs after all Update calls of the frame, so it sees the inventory state that frame
            // settled on.
            DeleteKeyHint.LateTick();
        }
    }
}
