// Stand-in for the game's scene: EventSystem, a 1920x1080 overlay Canvas and the windows the plug-in works on.
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Runner
{
    /// <summary>
    /// The game's scene objects, built as plain RectTransform hierarchies; world = screen
    /// coordinates. Positions are given from the parent's top-left corner, y downwards.
    /// </summary>
    internal sealed class GameScene
    {
        public readonly Canvas Canvas;
        public readonly InventoryGui Gui;
        public readonly Hud Hud;
        public readonly ZNetScene NetScene;
        // inactive holder of the prefabs (items, stations, pieces, UI templates)
        public readonly Transform Prefabs;
        private readonly TMP_FontAsset _font;
        private readonly Sprite _sprite;
        private readonly GameObject _tooltip;
        private readonly GameObject _sfx;

        public GameScene()
        {
            new GameObject("EventSystem").AddComponent<EventSystem>();
            new GameObject("ZoneSystem").AddComponent<ZoneSystem>();
            NetScene = new GameObject("ZNetScene").AddComponent<ZNetScene>();
            GameObject holder = new GameObject("Prefabs");
            holder.SetActive(false);
            Prefabs = holder.transform;
            _font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            _font.name = "Font";
            Texture2D texture = new Texture2D(4, 4);
            _sprite = Sprite.Create(texture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);
            _sprite.name = "icon";
            _tooltip = Img("Tooltip", Prefabs, 0, 0, 200, 60).gameObject;
            Text("Text", _tooltip.transform, "", 0, 0, 200, 60);
            _sfx = new GameObject("sfx_button");
            _sfx.transform.SetParent(Prefabs, false);

            GameObject canvasGo = new GameObject("GUI", typeof(RectTransform));
            Canvas = canvasGo.AddComponent<Canvas>();
            Canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            RectTransform canvasRect = (RectTransform)canvasGo.transform;
            canvasRect.anchorMin = Vector2.zero;
            canvasRect.anchorMax = Vector2.zero;
            canvasRect.pivot = new Vector2(0.5f, 0.5f);
            // An overlay canvas in Unity takes its size and position from the screen, but here the
            // canvas rectangle is fixed by hand at 1920x1080 with its centre at (960, 540), so the
            // rest of the scene can treat these numbers as screen coordinates.
            canvasRect.sizeDelta = new Vector2(1920f, 1080f);
            canvasRect.anchoredPosition = new Vector2(960f, 540f);

            Gui = Stretch("InventoryGui", canvasRect).gameObject.AddComponent<InventoryGui>();
            BuildInventory(Gui);
            Hud = Stretch("Hud", canvasRect).gameObject.AddComponent<Hud>();
            BuildHud(Hud);
            KeyHints hints = Rect("KeyHints", canvasRect, 0, 1000, 1920, 60).gameObject.AddComponent<KeyHints>();
            hints.m_inventoryHints = HintRow("InventoryHints", hints.transform, "Ctrl", "Shift");
            hints.m_inventoryHintsGamepad = HintRow("InventoryHintsGamepad", hints.transform, "X", "Y");
        }

        private void BuildInventory(InventoryGui gui)
        {
            RectTransform root = Stretch("root", gui.transform);
            gui.m_inventoryRoot = root;

            Image crafting = Img("Crafting", root, 80, 120, 720, 860);
            gui.m_craftingStationName = Text("StationName", crafting.transform, "", 20, 10, 680, 40);
            gui.m_tabCraft = Btn("TabCraft", crafting.transform, "$inventory_craftbutton", 20, 60, 160, 40, gui.OnTabCraftPressed);
            gui.m_tabUpgrade = Btn("TabUpgrade", crafting.transform, "$inventory_upgradebutton", 190, 60, 160, 40, gui.OnTabUpgradePressed);
            gui.m_repairButton = Btn("RepairButton", crafting.transform, "$inventory_repair", 600, 60, 100, 40, gui.OnRepairPressed);
            // the list box, its viewport, and the list root that grows with the elements
            Image box = Img("RecipeList", crafting.transform, 20, 120, 320, 720);
            RectTransform listRoot = Rect("ListRoot", Stretch("Recipes", box.transform), 0, 0, 0, 720);
            listRoot.anchorMax = new Vector2(1f, 1f);
            gui.m_recipeListRoot = listRoot;

            Image description = Img("Description", crafting.transform, 360, 120, 340, 720);
            gui.m_recipeName = Text("recipe_name", description.transform, "", 10, 10, 320, 40);
            RectTransform requirements = Rect("Requirements", description.transform, 10, 70, 320, 100);
            gui.m_recipeRequirementList = new GameObject[4];
            for (int i = 0; i < 4; i++)
            {
                RectTransform res = Rect("res_" + i, requirements, i * 80, 0, 76, 100);
                Img("res_icon", res, 18, 0, 40, 40, true);
                Text("res_name", res, "", 0, 45, 76, 25);
                Text("res_amount", res, "", 0, 70, 76, 25);
                gui.m_recipeRequirementList[i] = res.gameObject;
            }
            gui.m_craftButton = Btn("CraftButton", description.transform, "$inventory_craftbutton", 70, 640, 200, 50, gui.OnCraftPressed);
            GameObject progress = Img("CraftProgressPanel", description.transform, 70, 640, 200, 50).gameObject;
            RectTransform barRoot = Rect("ProgressBar", progress.transform, 10, 30, 180, 14);
            GuiBar bar = barRoot.gameObject.AddComponent<GuiBar>();
            bar.m_bar = Img("bar", barRoot, 0, 0, 180, 14).rectTransform;
            Text("Text", progress.transform, "$inventory_crafting", 10, 4, 180, 24);
            progress.SetActive(false);
            Set(gui, "m_craftProgressPanel", progress);
            Set(gui, "m_craftProgressBar", bar);

            Image player = Img("Player", root, 880, 120, 900, 360);
            gui.m_playerGrid = Img("PlayerGrid", player.transform, 20, 20, 640, 320).gameObject.AddComponent<InventoryGrid>();
            Image info = Img("InfoPanel", player.transform, 700, 20, 180, 320);
            gui.m_infoPanel = info.rectTransform;
            Img("armor_icon", info.transform, 78, 40, 24, 24, true);
            gui.m_armor = Text("ac_text", info.transform, "0", 40, 70, 100, 30);
            Img("weight_icon", info.transform, 78, 160, 24, 24, true);
            gui.m_weight = Text("weight_text", info.transform, "0/300", 40, 190, 100, 30);

            Image container = Img("Container", root, 880, 520, 900, 300);
            gui.m_container = container.rectTransform;
            gui.m_containerName = Text("container_name", container.transform, "", 20, 10, 400, 30);
            gui.m_containerGrid = Img("ContainerGrid", container.transform, 20, 50, 480, 240).gameObject.AddComponent<InventoryGrid>();
            gui.m_containerWeight = Text("container_weight", container.transform, "0", 700, 60, 180, 30);
            gui.m_takeAllButton = Btn("TakeAll", container.transform, "$inventory_takeall", 540, 240, 160, 40, null);
            gui.m_stackAllButton = Btn("StackAll", container.transform, "$inventory_stackall", 720, 240, 160, 40, null);
            container.gameObject.SetActive(false);

            Image element = Img("RecipeElement", Prefabs, 0, 0, 300, 32);
            element.gameObject.AddComponent<Button>().targetGraphic = element;
            Img("icon", element.transform, 4, 2, 28, 28, true);
            Text("name", element.transform, "", 40, 0, 250, 32);
            Img("selected", element.transform, 0, 0, 300, 32).gameObject.SetActive(false);
            gui.m_recipeElementPrefab = element.gameObject;
            root.gameObject.SetActive(false);
        }

        private void BuildHud(Hud hud)
        {
            Image window = Img("PieceSelection", hud.transform, 560, 200, 800, 600);
            hud.m_pieceSelectionWindow = window.gameObject;
            Image field = Img("SearchField", window.transform, 20, 20, 300, 34);
            TMP_InputField input = field.gameObject.AddComponent<TMP_InputField>();
            RectTransform area = Stretch("Text Area", field.transform);
            area.offsetMin = new Vector2(10f, 0f);
            area.offsetMax = new Vector2(-10f, 0f);
            input.placeholder = Text("Placeholder", area, "Search", 0, 0, 0, 0, true);
            input.textComponent = Text("Text", area, "", 0, 0, 0, 0, true);
            input.textViewport = area;
            input.targetGraphic = field;
            Text("SearchBarHint", field.transform, "Ctrl+F", 220, 0, 80, 34);
            hud.m_buildUi.m_searchField = input;
            hud.m_pieceListRoot = Rect("PieceList", window.transform, 20, 70, 760, 440);
            Set(hud, "m_buildSelection", Text("SelectedPiece", window.transform, "", 20, 530, 760, 40));
            window.gameObject.SetActive(false);

            Image icon = Img("PieceIcon", Prefabs, 0, 0, 64, 64);
            icon.gameObject.AddComponent<BuildUiPieceButton>();
            Img("icon", icon.transform, 8, 8, 48, 48, true);
            hud.m_pieceIconPrefab = icon.gameObject;
        }

        // a row of "key + key2: action" hint panels, for Drop and Split
        private GameObject HintRow(string name, Transform parent, string dropKey, string splitKey)
        {
            RectTransform row = Rect(name, parent, 600, 0, 720, 60);
            string[,] hints = { { "Drop", dropKey }, { "Split", splitKey } };
            for (int i = 0; i < 2; i++)
            {
                RectTransform panel = Rect(hints[i, 0], row, i * 240, 0, 220, 60);
                Text("Key", panel, hints[i, 1], 0, 15, 60, 30);
                Text("Plus", panel, "+", 60, 15, 20, 30);
                Text("Key2", panel, "LMB", 80, 15, 60, 30);
                Text("Text", panel, hints[i, 0], 140, 15, 80, 30);
            }
            return row.gameObject;
        }

        /// <summary>Sets a field of any visibility (the scene's serialized private fields).</summary>
        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);
        }

        private static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
        {
            RectTransform rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            rect.SetParent(parent, false);
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            rect.pivot = new Vector2(0f, 1f);
            rect.sizeDelta = new Vector2(w, h);
            rect.anchoredPosition = new Vector2(x, -y);
            return rect;
        }

        // fills its parent
        private static RectTransform Stretch(string name, Transform parent)
        {
            RectTransform rect = Rect(name, parent, 0, 0, 0, 0);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            return rect;
        }

        private Image Img(string name, Transform parent, float x, float y, float w, float h, bool sprite = false)
        {
            Image image = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
            image.sprite = sprite ? _sprite : null;
            return image;
        }

        private TMP_Text Text(string name, Transform parent, string text, float x, float y, float w, float h, bool stretch = false)
        {
            RectTransform rect = stretch ? Stretch(name, parent) : Rect(name, parent, x, y, w, h);
            TextMeshProUGUI label = rect.gameObject.AddComponent<TextMeshProUGUI>();
            label.font = _font;
            label.text = Localization.instance.Localize(text);
            return label;
        }

        // a labelled button with the game's click sound and tooltip
        private Button Btn(string name, Transform parent, string label, float x, float y, float w, float h, UnityAction onClick)
        {
            Image image = Img(name, parent, x, y, w, h);
            Button button = image.gameObject.AddComponent<Button>();
            button.targetGraphic = image;
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            image.gameObject.AddComponent<ButtonSfx>().m_sfxPrefab = _sfx;
            UITooltip tooltip = image.gameObject.AddComponent<UITooltip>();
            tooltip.m_text = label;
            Set(tooltip, "m_tooltipPrefab", _tooltip);
            Text("Text", image.transform, label, 0, 0, 0, 0, true);
            return button;
        }
    }
}
