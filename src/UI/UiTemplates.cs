using Brimevel.TabSecret.Core;
using TMPro;
using UnityEngine;

namespace Brimevel.TabSecret.UI
{
    // Acha na própria aba de construção do jogo os objetos modelo que o mod
    // clona para montar a interface: o botão de aba (clonado para os botões de
    // navegação) e o campo de busca.
    internal static class UiTemplates
    {
        public static GameObject TabButton;
        public static TMP_InputField SearchField;

        /// <summary>
        /// Peut être rappelé sans dommage : le jeu reconstruit ses onglets et le champ de recherche en s'appuyant sur
        /// les références qu'on a prises, qui ne sont alors plus actives.
        /// </summary>
        public static bool Resolve(InventoryGui gui)
        {
            TabButton = gui != null && gui.m_tabUpgrade != null ? gui.m_tabUpgrade.gameObject : null;
            // The search field can be missing. The mod carries on without it and only logs a
            // warning.
            SearchField = Reflect.GetBuildSearchField();

            if (SearchField == null)
            {
                ModLog.Warn("Build menu search field not found: the search field will not be shown");
            }
            // Only the tab button decides success.
            return TabButton != null;
        }
    }
}
