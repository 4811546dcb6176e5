using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Brimevel.TabSecret.UI
{
    internal static class UiUtil
    {
        // Cor de destaque: âmbar com presença, visível sobre o fundo escuro do painel.
        public static readonly Color NewAccent = new Color(1f, 0.6f, 0.15f, 1f);

        // Zera a navegação dos Selectables da raiz para o foco não escapar do
        // clone pelo d-pad.
        public static void NoNavigation(GameObject root)
        {
            if (root == null) return;
            foreach (var selectable in root.GetComponentsInChildren<Selectable>(true))
            {
                // With no navigation, gamepad or keyboard focus never moves onto these controls.
                selectable.navigation = new Navigation { mode = Navigation.Mode.None };
            }
        }

        public static void SetAccent(GameObject buttonObject, bool accent, Color normal)
        {
            var button = buttonObject != null ? buttonObject.GetComponent<Button>() : null;
            if (button != null && button.targetGraphic != null)
            {
                // The caller passes normal as the colour to return to when the accent is removed.
                button.targetGraphic.color = accent ? NewAccent : normal;
            }
        }

        // Ancora um RectTransform pelo canto superior esquerdo do pai, com
        // sizeDelta explícito: evita o estiramento herdado do modelo em stretch.
        public static void PlaceTopLeft(RectTransform rect, Vector2 position, Vector2 size)
        {
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = size;
            rect.anchoredPosition = position;
        }

        // Destrói componentes pelo nome do tipo, já que os tipos são internos
        // do jogo e não são referenciáveis.
        public static void DestroyComponentsByName(GameObject go, params string[] typeNames)
        {
            foreach (var component in go.GetComponents<Component>())
            {
                // Missing scripts come back as null components.
                if (component == null) continue;

                var name = component.GetType().Name;
                for (var i = 0; i < typeNames.Length; i++)
                {
                    if (name == typeNames[i])
                    {
                        // Destroy takes effect at the end of the frame, not immediately.
                        Object.Destroy(component);
                        // One component is destroyed at most once, even if several names match.
                        break;
                    }
                }
            }
        }

        public static void DestroyChild(Transform parent, string childName)
        {
            // Find looks at direct children by name, or by a path.
            var child = parent.Find(childName);
            if (child != null) Object.Destroy(child.gameObject);
        }

        // Tira do clone da aba vanilla o que não pode fazer parte do layout do
        // mod: o controlador de gamepad da aba, a cor de texto do botão, a dica
        // do gamepad e o realce de seleção.
        /// <summary>Retire ce qui, dans un onglet cloné, peut traîner un état venu de l'original.</summary>
        public static void StripTabClone(GameObject go)
        {
            DestroyComponentsByName(go, "UIGamePad", "ButtonTextColor");
            DestroyChild(go.transform, "gamepad_hint");
            DestroyChild(go.transform, "Selected");
        }

        // O clone de um botão de aba herda o texto dela, que às vezes é longo demais para o botão: o autofit o reduz à largura. Fica de uma linha, nunca quebra, e o excesso vira reticências.
        public static void FitLabel(TMPro.TMP_Text text)
        {
            if (text == null) return;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Ellipsis;
            text.enableAutoSizing = true;
            // Autosizing never goes below 8.
            // The text shrinks down to size 8 before ellipsis is applied.
            text.fontSizeMin = 8f;
        }
    }
}
