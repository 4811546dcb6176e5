// Stand-in for the game's world and player input: runs the script's commands against the game's classes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Runner
{
    /// <summary>The script's commands: first the world (items, stations, recipes, pieces), then the player.</summary>
    internal sealed partial class Script
    {
        private static readonly string[] _buttons = { "AltPlace", "JoyLStick" };
        private readonly GameScene _scene = new GameScene();
        private readonly Dictionary<string, GameObject> _items = new Dictionary<string, GameObject>();
        // prefab -> mod name ("" for a bare mod)
        private readonly Dictionary<string, string> _itemMods = new Dictionary<string, string>();
        private readonly Dictionary<string, GameObject> _stations = new Dictionary<string, GameObject>();
        private readonly HashSet<string> _modStations = new HashSet<string>();
        private readonly List<Recipe> _recipes = new List<Recipe>();
        private readonly List<Piece> _pieces = new List<Piece>();
        private readonly List<string> _known = new List<string>();
        private readonly Dictionary<string, CraftingStation> _atStations = new Dictionary<string, CraftingStation>();
        private Player _player;
        private Container _chest;
        private int _shownMessages;

        public static void Frame()
        {
            // Every frame here advances a fixed 1/60 s (so wait 0.5 runs 30 frames), unlike the
            // game's frames, whose length follows the real frame rate.
            FrameDriver.RunFrame(1f / 60f);
            ZInput.EndFrame();
        }

        public void Run(string line)
        {
            string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            string rest = line.Substring(w[0].Length).Trim();
            bool world = w[0] == "item" || w[0] == "station" || w[0] == "recipe" || w[0] == "piece" || w[0] == "start";
            if (world && _player != null)
            {
                throw new ScriptException(w[0] + ": the world is already started");
            }
            if (!world && w[0] != "know" && w[0] != "globalkey" && _player == null)
            {
                throw new ScriptException(w[0] + ": start first");
            }
            switch (w[0])
            {
                case "item": Item(w); break;
                case "station": Station(w); break;
                case "recipe": AddRecipe(w); break;
                case "piece": AddPiece(w); break;
                case "know": Know(w); break;
                case "start": Start(); break;
                case "globalkey": ZoneSystem.instance.SetGlobalKey(Parse<GlobalKeys>(Arg(w, 1))); break;
                case "give": Give(w); break;
                case "relog": Relog(); break;
                case "open": Open(Arg(w, 1)); break;
                case "tab": Press(Arg(w, 1) == "craft" ? Gui.m_tabCraft : Arg(w, 1) == "upgrade" ? Gui.m_tabUpgrade : throw Bad("tab craft|upgrade"), true); break;
                case "close": Gui.Hide(); _scene.Hud.HidePieceSelection(); break;
                case "click": Click(rest); break;
                case "type": Type(w, rest); return;
                case "key": ZInput.Press(Parse<KeyCode>(Arg(w, 1)).ToString()); break;
                case "hold": ZInput.Hold(InputName(Arg(w, 1))); break;
                case "release": ZInput.Release(InputName(Arg(w, 1))); break;
                case "select": Select(Arg(w, 1)); break;
                case "craft": Gui.OnCraftPressed(); break;
                case "cancel": Gui.OnCraftCancelPressed(); break;
                case "repair": Gui.OnRepairPressed(); break;
                case "wait": Wait(Float(Arg(w, 1))); return;
                case "chest": Chest(w); break;
                case "chestgive": ChestGive(w); break;
                case "itemclick": ItemClick(Arg(w, 1)); break;
                case "pointer": Pointer(rest); break;
                case "mouse": Mouse(); break;
                case "build": _scene.Hud.ShowPieceSelection(_pieces, _player); break;
                case "hover": Hover(Arg(w, 1)); break;
                case "move": Console.WriteLine("move: " + ((bool)Call(_player.GetComponent<PlayerController>(), "TakeInput") ? "yes" : "no")); break;
                case "lang": Localization.instance.SetLanguage(Arg(w, 1)); break;
                case "show": Show(); break;
                default: throw new ScriptException("unknown command: " + w[0]);
            }
            Frame();
        }

        private InventoryGui Gui => _scene.Gui;

        // ---- world ----------------------------------------------------------

        private void Item(string[] w)
        {
            string prefab = Arg(w, 1);
            ItemDrop.ItemData.ItemType type = Parse<ItemDrop.ItemData.ItemType>(Arg(w, 2));
            GameObject go = NewPrefab(prefab, _items);
            ItemDrop.ItemData.SharedData shared = go.AddComponent<ItemDrop>().m_itemData.m_shared;
            shared.m_name = "$item_" + prefab.ToLowerInvariant();
            shared.m_itemType = type;
            string display = prefab;
            for (int i = 3; i < w.Length; i++)
            {
                string value = Option(w[i], out string key);
                switch (key)
                {
                    case "name": display = value.Replace('_', ' '); break;
                    case "skill": shared.m_skillType = Parse<Skills.SkillType>(value); break;
                    case "weight": shared.m_weight = Float(value); break;
                    case "stack": shared.m_maxStackSize = Int(value); break;
                    case "durability": shared.m_maxDurability = Float(value); break;
                    case "quality": shared.m_maxQuality = Int(value); break;
                    case "mod": _itemMods[prefab] = value ?? ""; break;
                    case "food":
                        string[] f = (value ?? "").Split(',');
                        if (f.Length != 3)
                        {
                            throw new ScriptException("food=<health>,<stamina>,<eitr>");
                        }
                        shared.m_food = Float(f[0]);
                        shared.m_foodStamina = Float(f[1]);
                        shared.m_foodEitr = Float(f[2]);
                        break;
                    default: throw new ScriptException("unknown item option: " + w[i]);
                }
            }
            Localization.instance.AddWord(shared.m_name.Substring(1), display);
        }

        private void Station(string[] w)
        {
            string prefab = Arg(w, 1);
            CraftingStation station = NewPrefab(prefab, _stations).AddComponent<CraftingStation>();
            station.m_name = "$piece_" + prefab.ToLowerInvariant();
            string display = prefab;
            for (int i = 2; i < w.Length; i++)
            {
                string value = Option(w[i], out string key);
                switch (key)
                {
                    case "name": display = value.Replace('_', ' '); break;
                    case "skill": station.m_craftingSkill = Parse<Skills.SkillType>(value); break;
                    case "mod": _modStations.Add(prefab); break;
                    default: throw new ScriptException("unknown station option: " + w[i]);
                }
            }
            Localization.instance.AddWord(station.m_name.Substring(1), display);
        }

        private void AddRecipe(string[] w)
        {
            Recipe recipe = ScriptableObject.CreateInstance<Recipe>();
            recipe.name = "Recipe_" + Arg(w, 1);
            recipe.m_item = Find(_items, Arg(w, 1), "item").GetComponent<ItemDrop>();
            recipe.m_craftingStation = Find(_stations, Arg(w, 2), "station").GetComponent<CraftingStation>();
            List<Piece.Requirement> resources = new List<Piece.Requirement>();
            foreach (string part in Arg(w, 3).Split(','))
            {
                string[] kv = part.Split(':');
                int amount = kv.Length == 2 ? Int(kv[1]) : throw new ScriptException("resources: <Res>:<n>[,<Res>:<n>...]");
                ItemDrop res = Find(_items, kv[0], "item").GetComponent<ItemDrop>();
                resources.Add(new Piece.Requirement { m_resItem = res, m_amount = amount, m_amountPerLevel = amount });
            }
            recipe.m_resources = resources.ToArray();
            for (int i = 4; i < w.Length; i++)
            {
                string value = Option(w[i], out string key);
                recipe.m_amount = key == "amount" ? Int(value) : throw new ScriptException("unknown recipe option: " + w[i]);
            }
            _recipes.Add(recipe);
        }

        private void AddPiece(string[] w)
        {
            string name = Arg(w, 1);
            Piece piece = NewPrefab(name, null).AddComponent<Piece>();
            piece.m_name = "$piece_" + name.ToLowerInvariant();
            Localization.instance.AddWord(piece.m_name.Substring(1), name);
            _pieces.Add(piece);
        }

        private GameObject NewPrefab(string name, Dictionary<string, GameObject> into)
        {
            if (_items.ContainsKey(name) || _stations.ContainsKey(name) || _pieces.Exists(p => p.name == name))
            {
                throw new ScriptException("already defined: " + name);
            }
            GameObject go = new GameObject(name);
            go.transform.SetParent(_scene.Prefabs, false);
            if (into != null)
            {
                into[name] = go;
            }
            return go;
        }

        private void Know(string[] w)
        {
            string name = Arg(w, 1);
            Piece piece = _pieces.Find(p => p.name == name);
            if (piece == null && !_items.ContainsKey(name))
            {
                throw new ScriptException("unknown item or piece: " + name);
            }
            if (_player == null)
            {
                _known.Add(name);
            }
            else if (piece != null)
            {
                _player.AddKnownPiece(piece);
            }
            else
            {
                List<Recipe> recipes = ObjectDB.instance.m_recipes.FindAll(r => r.m_item != null && r.m_item.gameObject.name == name);
                if (recipes.Count == 0)
                {
                    throw new ScriptException("no recipe makes " + name);
                }
                recipes.ForEach(_player.AddKnownRecipe);
            }
        }

        // ZNetScene wakes with the game's stations, ObjectDB copies the game's items and recipes,
        // then the mods add theirs, then the local player spawns
        private void Start()
        {
            ZNetScene scene = _scene.NetScene;
            foreach (KeyValuePair<string, GameObject> station in _stations)
            {
                if (!_modStations.Contains(station.Key))
                {
                    scene.m_prefabs.Add(station.Value);
                }
            }
            Call(scene, "Awake");
            foreach (string station in _modStations)
            {
                scene.m_prefabs.Add(_stations[station]);
            }

            ObjectDB game = new GameObject("ObjectDB_game").AddComponent<ObjectDB>();
            ObjectDB db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            List<Recipe> modRecipes = _recipes.FindAll(r => _itemMods.ContainsKey(r.m_item.name) || _modStations.Contains(r.m_craftingStation.name));
            foreach (KeyValuePair<string, GameObject> item in _items)
            {
                if (!_itemMods.ContainsKey(item.Key))
                {
                    game.m_items.Add(item.Value);
                }
            }
            game.m_recipes.AddRange(_recipes.FindAll(r => !modRecipes.Contains(r)));
            db.CopyOtherDB(game);
            UnityEngine.Object.Destroy(game.gameObject);
            foreach (KeyValuePair<string, string> mod in _itemMods)
            {
                if (mod.Value.Length > 0)
                {
                    ItemManager.Instance.AddItem(new CustomItem(_items[mod.Key], new BepInPlugin("mod." + mod.Value, mod.Value, "1.0")));
                }
                db.m_items.Add(_items[mod.Key]);
            }
            db.m_recipes.AddRange(modRecipes);
            Spawn(null);
        }

        // ---- player ---------------------------------------------------------

        // a new Player object; with a previous one, the same character (its data carried over)
        private void Spawn(Player previous)
        {
            GameObject go = new GameObject("Player");
            Player player = go.AddComponent<Player>();
            go.AddComponent<PlayerController>();
            if (previous == null)
            {
                foreach (string name in _known)
                {
                    Piece piece = _pieces.Find(p => p.name == name);
                    string token = piece != null ? piece.m_name : _items[name].GetComponent<ItemDrop>().m_itemData.m_shared.m_name;
                    player.m_knownRecipes.Add(token);
                    if (piece == null)
                    {
                        player.m_knownMaterial.Add(token);
                    }
                }
            }
            else
            {
                // A relog copies the character's data straight from the previous Player object in
                // memory, whereas the game rebuilds a character from its saved profile.
                player.m_customData = new Dictionary<string, string>(previous.m_customData);
                player.m_knownRecipes = new HashSet<string>(previous.m_knownRecipes);
                player.m_knownMaterial = new HashSet<string>(previous.m_knownMaterial);
                player.m_skills = previous.m_skills;
                player.GetInventory().GetAllItems().AddRange(previous.GetInventory().GetAllItems());
                UnityEngine.Object.Destroy(previous.gameObject);
            }
            _player = player;
            _shownMessages = 0;
            player.OnSpawned();
        }

        private void Relog()
        {
            if (InventoryGui.IsVisible())
            {
                Gui.Hide();
            }
            _scene.Hud.HidePieceSelection();
            Spawn(_player);
        }

        private void Give(string[] w)
        {
            GameObject prefab = Find(_items, Arg(w, 1), "item");
            int count = w.Length > 2 && !w[2].Contains('=') ? Int(w[2]) : 1;
            string worn = w.Length > 2 && w[w.Length - 1].StartsWith("worn=") ? Option(w[w.Length - 1], out _) : null;
            Inventory inventory = _player.GetInventory();
            if (!inventory.CanAddItem(prefab, count))
            {
                throw new ScriptException("no room for " + count + " " + prefab.name);
            }
            if (worn == null)
            {
                inventory.AddItem(prefab, count);
                return;
            }
            for (int i = 0; i < count; i++)
            {
                inventory.AddItem(prefab, 1).m_durability = Float(worn);
            }
        }

        private void Open(string station)
        {
            GameObject prefab = Find(_stations, station, "station");
            if (!_atStations.TryGetValue(station, out CraftingStation at))
            {
                at = _atStations[station] = UnityEngine.Object.Instantiate(prefab).GetComponent<CraftingStation>();
            }
            _player.SetCraftingStation(at);
            Gui.Show(null);
        }

        private void Chest(string[] w)
        {
            if (_chest != null)
            {
                UnityEngine.Object.Destroy(_chest.gameObject);
            }
            _chest = new GameObject("Chest").AddComponent<Container>();
            for (int i = 1; i < w.Length; i += 2)
            {
                _chest.GetInventory().AddItem(Find(_items, w[i], "item"), Int(Arg(w, i + 1)));
            }
            // The chest opens by calling RPC_OpenResponse directly with a zero sender and a
            // granted result, skipping the network request that comes before it in the game.
            Call(_chest, "RPC_OpenResponse", 0L, true);
        }

        private void ChestGive(string[] w)
        {
            Container open = Get<Container>(Gui, "m_currentContainer");
            if (open == null || !InventoryGui.IsVisible())
            {
                throw new ScriptException("chestgive: no chest is open");
            }
            open.GetInventory().AddItem(Find(_items, Arg(w, 1), "item"), w.Length > 2 ? Int(w[2]) : 1);
        }

        private void ItemClick(string prefab)
        {
            if (!InventoryGui.IsVisible())
            {
                throw new ScriptException("itemclick: the inventory is not open");
            }
            foreach (InventoryGrid grid in new[] { Gui.m_playerGrid, Gui.m_containerGrid })
            {
                List<ItemDrop.ItemData> items = grid.m_inventory != null ? Sorted(grid.m_inventory) : new List<ItemDrop.ItemData>();
                ItemDrop.ItemData item = items.Find(i => i.m_dropPrefab != null && i.m_dropPrefab.name == prefab);
                if (item != null)
                {
                    Gui.OnSelectedItem(grid, item, item.m_gridPos, InventoryGrid.Modifier.Select);
                    return;
                }
            }
            throw new ScriptException("itemclick: no stack of " + prefab);
        }

        private void Select(string prefab)
        {
            InventoryGui.RecipeDataPair pair = Get<List<InventoryGui.RecipeDataPair>>(Gui, "m_availableRecipes").Find(p =>
                p.Recipe.m_item.gameObject.name == prefab && p.InterfaceElement != null && p.InterfaceElement.activeInHierarchy);
            if (pair == null)
            {
                throw new ScriptException("select: " + prefab + " is not in the recipe list");
            }
            Press(pair.InterfaceElement.GetComponent<Button>(), false);
        }

        private void Click(string label)
        {
            // by object name, else by label; an interactable match wins
            List<Button> buttons = new List<Button>(_scene.Canvas.GetComponentsInChildren<Button>());
            List<Button> found = buttons.FindAll(b => Same(b.name, label));
            if (found.Count == 0)
            {
                found = buttons.FindAll(b => Array.Exists(b.GetComponentsInChildren<TMP_Text>(), t => Same(t.text.Trim(), label)));
            }
            Button button = found.Find(b => b.interactable) ?? (found.Count > 0 ? found[0] : null);
            if (button == null)
            {
                throw new ScriptException("click: no active button " + label);
            }
            Press(button, false);
        }

        // a pointer click: the selection moves to the button (or away, when it does not navigate), then onClick
        private static void Press(Button button, bool force)
        {
            if (!button.interactable && !force)
            {
                throw new ScriptException("button " + button.name + " is not interactable");
            }
            GameObject select = button.navigation.mode != Navigation.Mode.None ? button.gameObject : null;
            EventSystem.current.SetSelectedGameObject(select);
            button.onClick.Invoke();
        }

        // focuses the field, then types one character per frame
        private void Type(string[] w, string rest)
        {
            string name = Arg(w, 1);
            string text = rest.Substring(name.Length).TrimStart();
            TMP_InputField field = FindActive(name)?.GetComponent<TMP_InputField>();
            if (field == null)
            {
                throw new ScriptException("type: no active input field " + name);
            }
            // focusing selects the whole text (Unity's default): the first accepted character replaces it
            bool replace = EventSystem.current.currentSelectedGameObject != field.gameObject;
            EventSystem.current.SetSelectedGameObject(field.gameObject);
            foreach (char c in text)
            {
                string old = field.text;
                if (replace)
                {
                    field.SetTextWithoutNotify("");
                }
                field.TypeChar(c);
                if (replace && field.text.Length == 0)
                {
                    field.SetTextWithoutNotify(old);
                }
                else
                {
                    replace = false;
                }
                Frame();
            }
            if (text.Length == 0)
            {
                Frame();
            }
        }

        private void Wait(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Round(seconds * 60f));
            for (int i = 0; i < frames; i++)
            {
                Frame();
            }
        }

        private GameObject _pointed;

        private void Pointer(string name)
        {
            GameObject go = FindActive(name);
            if (go == null || !(go.transform is RectTransform rect))
            {
                throw new ScriptException("pointer: no active object " + name);
            }
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            ZInput.pointerPosition = (corners[0] + corners[2]) * 0.5f;
            _pointed = go;
        }

        private void Mouse()
        {
            GameObject selected = EventSystem.current.currentSelectedGameObject;
            if (selected != null && selected != _pointed)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }
            ZInput.Press("Mouse0");
        }

        private void Hover(string name)
        {
            Piece piece = _pieces.Find(p => p.name == name);
            BuildUiPieceButton button = _scene.Hud.GetPieceButtons().Find(b => b != null && piece != null && b.Piece == piece);
            if (button == null || !button.gameObject.activeInHierarchy)
            {
                throw new ScriptException("hover: no build menu button for " + name);
            }
            button.OnPointerEnter(new PointerEventData(EventSystem.current));
        }

        // ---- helpers --------------------------------------------------------

        // the first active object of that name on the canvas, depth first
        private GameObject FindActive(string name)
        {
            foreach (Transform t in _scene.Canvas.GetComponentsInChildren<Transform>())
            {
                if (t.name == name)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static List<ItemDrop.ItemData> Sorted(Inventory inventory)
        {
            List<ItemDrop.ItemData> items = new List<ItemDrop.ItemData>(inventory.GetAllItems());
            items.Sort((a, b) => a.m_gridPos.y != b.m_gridPos.y ? a.m_gridPos.y.CompareTo(b.m_gridPos.y) : a.m_gridPos.x.CompareTo(b.m_gridPos.x));
            return items;
        }

        private static string InputName(string name)
        {
            if (Array.IndexOf(_buttons, name) < 0)
            {
                Parse<KeyCode>(name);
            }
            return name;
        }

        private static ScriptException Bad(string message)
        {
            return new ScriptException(message);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }

        private static GameObject Find(Dictionary<string, GameObject> map, string name, string what)
        {
            return map.TryGetValue(name, out GameObject go) ? go : throw new ScriptException("unknown " + what + ": " + name);
        }

        private static string Arg(string[] w, int i)
        {
            return i < w.Length ? w[i] : throw new ScriptException(w[0] + ": missing argument " + i);
        }

        // "key=value" gives value; a bare "key" gives null
        private static string Option(string word, out string key)
        {
            int eq = word.IndexOf('=');
            key = eq < 0 ? word : word.Substring(0, eq);
            return eq < 0 ? null : word.Substring(eq + 1);
        }

        private static T Parse<T>(string text) where T : struct
        {
            return Enum.TryParse(text, false, out T value) && Enum.IsDefined(typeof(T), value)
                ? value : throw new ScriptException("not a " + typeof(T).Name + ": " + text);
        }

        private static int Int(string text)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : throw new ScriptException("not a number: " + text);
        }

        private static float Float(string text)
        {
            return float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : throw new ScriptException("not a number: " + text);
        }

        private static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        // calls a method of any visibility (so Harmony's patches on private methods run)
        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
        }
    }
}
