// Stand-in for the game's screen: the "show" command prints what it shows, one self-describing line each.
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Runner
{
    internal sealed partial class Script
    {
        private void Show()
        {
            Console.WriteLine("show:");
            bool visible = InventoryGui.IsVisible();
            Container chest = Get<Container>(Gui, "m_currentContainer");
            CraftingStation station = _player.GetCurrentCraftingStation();
            bool build = _scene.Hud.m_pieceSelectionWindow.activeSelf;
            if (visible)
            {
                Console.WriteLine("window: inventory" + (station != null ? " at " + Localization.instance.Localize(station.m_name) : ""));
            }
            if (visible && chest != null)
            {
                Console.WriteLine("window: chest " + Localization.instance.Localize(chest.m_name));
            }
            if (build)
            {
                Console.WriteLine("window: build");
            }
            GameObject focus = EventSystem.current.currentSelectedGameObject;
            if (focus != null)
            {
                Console.WriteLine("focus: " + focus.name);
            }
            foreach (Transform child in _scene.Canvas.transform)
            {
                Dump(child, 0);
            }

            if (visible && Gui.m_recipeListRoot.gameObject.activeInHierarchy)
            {
                foreach (InventoryGui.RecipeDataPair pair in Get<List<InventoryGui.RecipeDataPair>>(Gui, "m_availableRecipes"))
                {
                    GameObject element = pair.InterfaceElement;
                    if (element != null && element.activeInHierarchy)
                    {
                        string name = element.transform.Find("name").GetComponent<TMP_Text>().text;
                        Console.WriteLine("recipe: " + name + (HasBadge(element) ? " NEW" : ""));
                    }
                }
            }
            InventoryGui.RecipeDataPair selected = Get<InventoryGui.RecipeDataPair>(Gui, "m_selectedRecipe");
            if (visible && selected?.Recipe != null)
            {
                Console.WriteLine("selected: " + Localization.instance.Localize(selected.Recipe.m_item.m_itemData.m_shared.m_name)
                    + (selected.ItemData != null ? " upgrade to " + (selected.ItemData.m_quality + 1) : ""));
                foreach (GameObject res in Gui.m_recipeRequirementList)
                {
                    if (res.activeInHierarchy)
                    {
                        Console.WriteLine("requires: " + res.transform.Find("res_name").GetComponent<TMP_Text>().text
                            + " " + res.transform.Find("res_amount").GetComponent<TMP_Text>().text);
                    }
                }
            }
            ItemDrop.ItemData drag = Get<ItemDrop.ItemData>(Gui, "_dragItem");
            if (drag != null)
            {
                Console.WriteLine("dragging: " + drag.m_dropPrefab.name + " x" + drag.m_stack);
            }
            for (; _shownMessages < _player.m_messages.Count; _shownMessages++)
            {
                Console.WriteLine("message: " + _player.m_messages[_shownMessages]);
            }
            foreach (Skills.SkillType skill in Enum.GetValues<Skills.SkillType>())
            {
                float level = _player.m_skills.GetSkillLevel(skill);
                if (level != 0f)
                {
                    Console.WriteLine("skill: " + skill + " " + level.ToString("0.##"));
                }
            }
            PrintGrid("player", _player.GetInventory());
            if (visible && chest != null)
            {
                PrintGrid("chest", chest.GetInventory());
            }
            if (build)
            {
                foreach (BuildUiPieceButton button in _scene.Hud.GetPieceButtons())
                {
                    if (button != null && button.Piece != null)
                    {
                        Console.WriteLine("piece: " + Localization.instance.Localize(button.Piece.m_name) + (HasBadge(button.gameObject) ? " NEW" : ""));
                    }
                }
            }
        }

        // "ui: <indent>name (kinds) "text" [x,y wxh]" for each active object with a text, button, input, graphic or group
        private static void Dump(Transform t, int depth)
        {
            GameObject go = t.gameObject;
            if (!go.activeInHierarchy)
            {
                return;
            }
            List<string> kinds = new List<string>();
            string text = null;
            TMP_InputField input = go.GetComponent<TMP_InputField>();
            if (input != null && input.enabled)
            {
                kinds.Add("input");
                text = input.text;
            }
            Button button = go.GetComponent<Button>();
            if (button != null && button.enabled)
            {
                kinds.Add(button.interactable ? "button" : "button off");
            }
            Graphic graphic = go.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled)
            {
                kinds.Add(graphic is TMP_Text ? "text" : graphic is Image ? "image" : "graphic");
                text ??= (graphic as TMP_Text)?.text;
            }
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            if (group != null)
            {
                kinds.Add("group");
            }
            if (kinds.Count > 0)
            {
                StringBuilder line = new StringBuilder("ui: ").Append(' ', depth * 2).Append(go.name);
                line.Append(" (").Append(string.Join(", ", kinds)).Append(')');
                if (text != null)
                {
                    line.Append(" \"").Append(text).Append('"');
                }
                if (t is RectTransform rect)
                {
                    Vector3[] c = new Vector3[4];
                    rect.GetWorldCorners(c);
                    line.Append(" [").Append(Mathf.RoundToInt(c[0].x)).Append(',').Append(Mathf.RoundToInt(c[0].y)).Append(' ')
                        .Append(Mathf.RoundToInt(c[2].x - c[0].x)).Append('x').Append(Mathf.RoundToInt(c[2].y - c[0].y)).Append(']');
                }
                GuiBar bar = go.GetComponent<GuiBar>();
                if (bar != null)
                {
                    line.Append(" value=").Append(bar.GetValue().ToString("0.00"));
                }
                if (group != null)
                {
                    line.Append(" alpha=").Append(group.alpha.ToString("0.00"));
                }
                Console.WriteLine(line);
            }
            foreach (Transform child in t)
            {
                Dump(child, depth + 1);
            }
        }

        private static bool HasBadge(GameObject element)
        {
            return Array.Exists(element.GetComponentsInChildren<Transform>(), t => t.name == "TabSecret_NewBadge");
        }

        private static void PrintGrid(string name, Inventory inventory)
        {
            foreach (ItemDrop.ItemData item in Sorted(inventory))
            {
                string line = "grid " + name + " " + item.m_gridPos.x + "," + item.m_gridPos.y + ": "
                    + (item.m_dropPrefab != null ? item.m_dropPrefab.name : item.m_shared.m_name) + " x" + item.m_stack;
                if (item.m_quality > 1)
                {
                    line += " q" + item.m_quality;
                }
                if (item.GetMaxDurability() > 0f)
                {
                    line += " " + Mathf.RoundToInt(item.m_durability) + "/" + Mathf.RoundToInt(item.GetMaxDurability());
                }
                Console.WriteLine(line);
            }
        }
    }
}
