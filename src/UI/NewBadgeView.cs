using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Brimevel.TabSecret.Lang;

namespace Brimevel.TabSecret.UI
{
    /// <summary>
    /// The "NEW" badge on unseen recipe elements, pinned to the icon's top right corner.
    ///
    /// The badge is a clone of the element's name text for its look, with its children removed
    /// and its text settings replaced. One badge per element.
    /// </summary>
    internal static class NewBadgeView
    {
        private const string BadgeName = "TabSecret_NewBadge";

        /// <summary>Adds the badge as the last child of the element icon so it draws on top.</summary>
        /// <param name="element">Recipe element.</param>
        public static void Attach(GameObject element)
        {
            if (element == null)
            {
                return;
            }

            // the icon if there is one, otherwise the row itself
            Transform anchor = element.transform.Find("icon");
            Transform parent = anchor != null ? anchor : element.transform;
            // Repeated calls are no-ops, so each icon or row gets at most one badge.
            if (parent.Find(BadgeName) != null)
            {
                return;
            }

            // no vanilla name text means nothing to copy the style from
            Transform nameTransform = element.transform.Find("name");
            if (nameTransform == null ||
                nameTransform.GetComponent<TMP_Text>() == null)
            {
                return;
            }

            // The clone is made from the name text so the badge inherits its font and material.
            GameObject go = UnityEngine.Object.Instantiate(nameTransform.gameObject, parent, false);
            go.name = BadgeName;

            // only the text on the clone, its children are removed
            for (int i = go.transform.childCount - 1; i >= 0; i--)
            {
                // Destroy is deferred, so the children go at the end of the frame.
                UnityEngine.Object.Destroy(go.transform.GetChild(i).gameObject);
            }

            TMP_Text text = go.GetComponent<TMP_Text>();
            text.text = Loc.T(Tokens.UiNewBadge);
            text.enableAutoSizing = false;
            text.fontSize = 10f;
            text.fontStyle = FontStyles.Bold;
            text.color = Color.white;
            text.alignment = TextAlignmentOptions.TopRight;
            text.raycastTarget = false;
            // Overflow lets the text go past the fixed 60 by 14 box instead of being cut.
            text.overflowMode = TextOverflowModes.Overflow;

            RectTransform rect = text.rectTransform;
            // Anchor and pivot at the top right corner, inset by one unit on each side.
            rect.anchorMin = new Vector2(1f, 1f);
            rect.anchorMax = new Vector2(1f, 1f);
            rect.pivot = new Vector2(1f, 1f);
            rect.sizeDelta = new Vector2(60f, 14f);
            rect.anchoredPosition = new Vector2(-1f, -1f);
        }

        /// <summary>Removes the badge from the element.</summary>
        public static void Remove(GameObject element)
        {
            if (element == null)
            {
                return;
            }

            // The whole element is searched because the badge may sit under the icon or under the
            // row itself. Only the first match is removed.
            foreach (Transform t in element.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == BadgeName)
                {
                    UnityEngine.Object.Destroy(t.gameObject);
                    return;
                }
            }
        }
    }
}
