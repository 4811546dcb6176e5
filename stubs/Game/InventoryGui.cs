// Stand-in for the game's inventory window: InventoryGui (grids, crafting, repair), InventoryGrid, GuiBar.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>A progress bar: its bar's width follows the value.</summary>
public class GuiBar : MonoBehaviour
{
    public RectTransform m_bar;
    private float _width = -1f;
    private float _value;

    public void SetValue(float value)
    {
        _value = Mathf.Clamp01(value);
        if (m_bar == null)
        {
            return;
        }
        if (_width < 0f)
        {
            _width = m_bar.sizeDelta.x;
        }
        m_bar.sizeDelta = new Vector2(_width * _value, m_bar.sizeDelta.y);
    }

    public float GetValue()
    {
        return _value;
    }
}

/// <summary>The grid view of one inventory.</summary>
public class InventoryGrid : MonoBehaviour
{
    public Inventory m_inventory;

    /// <summary>How a grid click was made.</summary>
    public enum Modifier
    {
        Select,
        Split,
        Move
    }

    public Inventory GetInventory()
    {
        return m_inventory;
    }
}

/// <summary>The inventory window: player and chest grids, crafting and repair.</summary>
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public RectTransform m_inventoryRoot;
    public RectTransform m_container;
    public RectTransform m_infoPanel;
    public RectTransform m_recipeListRoot;
    public GameObject m_recipeElementPrefab;
    public GameObject[] m_recipeRequirementList = new GameObject[0];
    public Button m_craftButton;
    public Button m_repairButton;
    public Button m_tabCraft;
    public Button m_tabUpgrade;
    public Button m_stackAllButton;
    public Button m_takeAllButton;
    public TMP_Text m_armor;
    public TMP_Text m_weight;
    public TMP_Text m_containerWeight;
    public TMP_Text m_containerName;
    public TMP_Text m_craftingStationName;
    public TMP_Text m_recipeName;
    public InventoryGrid m_playerGrid;
    public InventoryGrid m_containerGrid;
    public int m_multiCraftAmount = 5;
    public float m_multiCraftDuration = 4f;
    public float m_craftDuration = 2f;

    private float m_recipeListSpace = 34f;
    private float m_recipeListBaseSize = 720f;
    private float m_craftTimer = -1f;
    private RecipeDataPair m_selectedRecipe;
    private bool m_multiCrafting;
#pragma warning disable CS0649 // set by the scene (the runner) and by the plug-in, through reflection
    private bool m_touchMultiCrafting;
    private GameObject m_craftProgressPanel;
    private GuiBar m_craftProgressBar;
#pragma warning restore CS0649
    private List<RecipeDataPair> m_availableRecipes = new List<RecipeDataPair>();
    private Container m_currentContainer;
    private ItemDrop.ItemData _dragItem;

    /// <summary>A listed recipe: for upgrades with the item to upgrade, and its list element.</summary>
    public class RecipeDataPair
    {
        public Recipe Recipe;
        public ItemDrop.ItemData ItemData;
        public GameObject InterfaceElement;
    }

    private void Awake()
    {
        instance = this;
    }

    public static bool IsVisible()
    {
        return instance != null && instance.m_inventoryRoot != null && instance.m_inventoryRoot.gameObject.activeSelf;
    }

    /// <summary>Opens the window, with the chest's panel when a container is given.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Show(Container container)
    {
        Player player = Player.m_localPlayer;
        m_inventoryRoot.gameObject.SetActive(true);
        m_currentContainer = container;
        m_container.gameObject.SetActive(container != null);
        m_playerGrid.m_inventory = player.GetInventory();
        m_containerGrid.m_inventory = container != null ? container.GetInventory() : null;
        if (container != null)
        {
            m_containerName.text = Localization.instance.Localize(container.m_name);
        }
        SetTab(true);
        SetupCrafting();
        UpdateCraftingPanel(true);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hide()
    {
        m_inventoryRoot.gameObject.SetActive(false);
        m_currentContainer = null;
        _dragItem = null;
        m_craftTimer = -1f;
        m_multiCrafting = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool InCraftTab()
    {
        return !m_tabCraft.interactable;
    }

    public void OnTabCraftPressed()
    {
        SetTab(true);
        UpdateCraftingPanel(false);
    }

    public void OnTabUpgradePressed()
    {
        SetTab(false);
        UpdateCraftingPanel(false);
    }

    // the chosen tab's button is the non-interactable one
    private void SetTab(bool craft)
    {
        m_tabCraft.interactable = !craft;
        m_tabUpgrade.interactable = craft;
    }

    /// <summary>Sets the crafting panel up for the station the player stands at.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetupCrafting()
    {
        CraftingStation station = Player.m_localPlayer.GetCurrentCraftingStation();
        m_craftingStationName.text = Localization.instance.Localize(station != null ? station.m_name : "$inventory_crafting");
        m_repairButton.gameObject.SetActive(station != null);
    }

    /// <summary>Lists the craftable (or upgradable) recipes, keeping the selection when it is still listed.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateCraftingPanel(bool focusView)
    {
        Player player = Player.m_localPlayer;
        List<Recipe> recipes = new List<Recipe>();
        player.GetAvailableRecipes(ref recipes);
        if (!InCraftTab())
        {
            recipes.RemoveAll(r => FindUpgradable(player, r).Count == 0);
        }
        RecipeDataPair previous = m_selectedRecipe;
        UpdateRecipeList(recipes);
        int index = previous == null ? -1
            : m_availableRecipes.FindIndex(p => p.Recipe == previous.Recipe && p.ItemData == previous.ItemData);
        SetRecipe(index >= 0 ? index : (m_availableRecipes.Count > 0 ? 0 : -1), focusView);
    }

    // the player's stacks of the recipe's item that can still be upgraded
    private static List<ItemDrop.ItemData> FindUpgradable(Player player, Recipe recipe)
    {
        ItemDrop.ItemData.SharedData shared = recipe.m_item.m_itemData.m_shared;
        return player.GetInventory().GetAllItems().FindAll(i => i.m_shared.m_name == shared.m_name && i.m_quality < shared.m_maxQuality);
    }

    /// <summary>Rebuilds the list: one element per recipe (upgrade tab: per upgradable stack).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipeList(List<Recipe> recipes)
    {
        Player player = Player.m_localPlayer;
        foreach (RecipeDataPair pair in m_availableRecipes)
        {
            Destroy(pair.InterfaceElement);
        }
        m_availableRecipes.Clear();
        foreach (Recipe recipe in recipes)
        {
            if (InCraftTab())
            {
                AddRecipeToList(player, recipe, null, player.HaveRequirements(recipe, false, 1, 1));
                continue;
            }
            foreach (ItemDrop.ItemData item in FindUpgradable(player, recipe))
            {
                AddRecipeToList(player, recipe, item, player.HaveRequirements(recipe, false, item.m_quality + 1, 1));
            }
        }
        float height = Mathf.Max(m_recipeListBaseSize, m_availableRecipes.Count * m_recipeListSpace);
        m_recipeListRoot.sizeDelta = new Vector2(m_recipeListRoot.sizeDelta.x, height);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddRecipeToList(Player player, Recipe recipe, ItemDrop.ItemData item, bool canCraft)
    {
        GameObject element = Instantiate(m_recipeElementPrefab, m_recipeListRoot);
        element.SetActive(true);
        ((RectTransform)element.transform).anchoredPosition = new Vector2(0f, -m_availableRecipes.Count * m_recipeListSpace);
        TMP_Text label = element.transform.Find("name").GetComponent<TMP_Text>();
        label.text = Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name);
        label.color = canCraft ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
        element.GetComponent<Button>().onClick.AddListener(() => OnSelectedRecipe(element));
        m_availableRecipes.Add(new RecipeDataPair { Recipe = recipe, ItemData = item, InterfaceElement = element });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedRecipe(GameObject button)
    {
        SetRecipe(m_availableRecipes.FindIndex(p => p.InterfaceElement == button), false);
    }

    /// <summary>Selects the listed recipe at index (-1: none) and marks its element.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetRecipe(int index, bool center)
    {
        // center is ignored in this stub; in the game a true center scrolls the recipe list so the
        // chosen element is in view.
        m_selectedRecipe = index >= 0 && index < m_availableRecipes.Count ? m_availableRecipes[index] : null;
        foreach (RecipeDataPair pair in m_availableRecipes)
        {
            pair.InterfaceElement.transform.Find("selected").gameObject.SetActive(pair == m_selectedRecipe);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (!IsVisible() || player == null)
        {
            return;
        }
        UpdateRecipe(player, Time.deltaTime);
        // The limit here is always 300; the game shows the player's own maximum carry weight.
        m_weight.text = Mathf.RoundToInt(player.GetInventory().GetTotalWeight()) + "/300";
        if (m_currentContainer != null)
        {
            m_containerWeight.text = Mathf.RoundToInt(m_currentContainer.GetInventory().GetTotalWeight()).ToString();
        }
    }

    /// <summary>Shows the selected recipe's requirements (have/need) and runs a craft in progress.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRecipe(Player player, float dt)
    {
        Recipe recipe = m_selectedRecipe?.Recipe;
        ItemDrop.ItemData item = m_selectedRecipe?.ItemData;
        int quality = item != null ? item.m_quality + 1 : 1;
        int amount = m_touchMultiCrafting && item == null ? m_multiCraftAmount : 1;
        m_recipeName.text = recipe != null ? Localization.instance.Localize(recipe.m_item.m_itemData.m_shared.m_name) : "";
        for (int i = 0; i < m_recipeRequirementList.Length; i++)
        {
            GameObject element = m_recipeRequirementList[i];
            Piece.Requirement res = recipe != null && i < recipe.m_resources.Length ? recipe.m_resources[i] : null;
            element.SetActive(res != null);
            if (res != null)
            {
                string name = res.m_resItem.m_itemData.m_shared.m_name;
                element.transform.Find("res_name").GetComponent<TMP_Text>().text = Localization.instance.Localize(name);
                element.transform.Find("res_amount").GetComponent<TMP_Text>().text =
                    player.GetInventory().CountItems(name) + "/" + res.GetAmount(quality) * amount;
            }
        }
        m_craftButton.interactable = recipe != null && (Free(player) || player.HaveRequirements(recipe, false, quality, amount));
        m_craftButton.GetComponentInChildren<TMP_Text>(true).text =
            Localization.instance.Localize(item != null ? "$inventory_upgradebutton" : "$inventory_craftbutton") + (amount > 1 ? " x" + amount : "");
        if (m_craftTimer >= 0f)
        {
            m_craftTimer += dt;
            float duration = m_multiCrafting ? m_multiCraftDuration : m_craftDuration;
            m_craftProgressBar.SetValue(m_craftTimer / duration);
            if (m_craftTimer >= duration)
            {
                m_craftTimer = -1f;
                DoCrafting(player);
            }
        }
        m_craftProgressPanel.SetActive(m_craftTimer >= 0f);
        m_craftButton.gameObject.SetActive(m_craftTimer < 0f);
    }

    private static bool Free(Player player)
    {
        return player.NoCostCheat() || ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(GlobalKeys.NoCraftCost);
    }

    /// <summary>Starts crafting the selected recipe; with AltPlace held, m_multiCraftAmount of them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftPressed()
    {
        Player player = Player.m_localPlayer;
        RecipeDataPair pair = m_selectedRecipe;
        if (pair == null || pair.Recipe == null || m_craftTimer >= 0f)
        {
            return;
        }
        bool multi = pair.ItemData == null && (ZInput.GetButton("AltPlace") || ZInput.GetButton("JoyLStick"));
        int quality = pair.ItemData != null ? pair.ItemData.m_quality + 1 : 1;
        if (!Free(player) && !player.HaveRequirements(pair.Recipe, false, quality, multi ? m_multiCraftAmount : 1))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }
        m_craftTimer = 0f;
        if (multi)
        {
            m_multiCrafting = true;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCraftCancelPressed()
    {
        m_craftTimer = -1f;
        m_multiCrafting = false;
    }

    /// <summary>The craft is done: takes the resources and adds the items (or raises the item's quality).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void DoCrafting(Player player)
    {
        RecipeDataPair pair = m_selectedRecipe;
        int count = m_multiCrafting && pair?.ItemData == null ? m_multiCraftAmount : 1;
        m_multiCrafting = false;
        if (pair == null || pair.Recipe == null)
        {
            return;
        }
        Recipe recipe = pair.Recipe;
        Inventory inventory = player.GetInventory();
        int quality = pair.ItemData != null ? pair.ItemData.m_quality + 1 : 1;
        int amount = recipe.GetAmount(quality, out _, out _, count);
        if (!Free(player) && !player.HaveRequirements(recipe, false, quality, count))
        {
            player.Message(MessageHud.MessageType.Center, "$msg_missingrequirement");
            return;
        }
        if (pair.ItemData == null && !inventory.CanAddItem(recipe.m_item.gameObject, amount))
        {
            player.Message(MessageHud.MessageType.Center, "$inventory_full");
            return;
        }
        if (!Free(player))
        {
            player.ConsumeResources(recipe.m_resources, quality, count);
        }
        if (pair.ItemData != null)
        {
            pair.ItemData.m_quality = quality;
            pair.ItemData.m_durability = pair.ItemData.GetMaxDurability();
        }
        else
        {
            inventory.AddItem(recipe.m_item.gameObject, amount);
        }
        CraftingStation station = player.GetCurrentCraftingStation();
        player.RaiseSkill(station != null ? station.m_craftingSkill : Skills.SkillType.Crafting, count);
        UpdateCraftingPanel(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRepairPressed()
    {
        RepairOneItem();
    }

    /// <summary>Repairs the first worn item the current station can repair.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RepairOneItem()
    {
        Player player = Player.m_localPlayer;
        CraftingStation station = player.GetCurrentCraftingStation();
        if (station == null && !player.NoCostCheat() || station != null && !station.CheckUsable(player, false))
        {
            return;
        }
        List<ItemDrop.ItemData> worn = new List<ItemDrop.ItemData>();
        player.GetInventory().GetWornItems(worn);
        foreach (ItemDrop.ItemData item in worn)
        {
            if (!CanRepair(item))
            {
                continue;
            }
            player.RaiseSkill(Skills.SkillType.Crafting, 1f - item.m_durability / item.GetMaxDurability());
            item.m_durability = item.GetMaxDurability();
            if (station != null)
            {
                station.m_repairItemDoneEffects.Create(station.transform.position, Quaternion.identity);
            }
            player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("$msg_repaired", item.m_shared.m_name));
            return;
        }
        player.Message(MessageHud.MessageType.Center, "$msg_doesnotneedrepair");
    }

    /// <summary>An item can be repaired where its recipe is made (anywhere under the no-cost cheat).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool CanRepair(ItemDrop.ItemData item)
    {
        Player player = Player.m_localPlayer;
        if (player == null || !item.m_shared.m_canBeRepaired)
        {
            return false;
        }
        if (player.NoCostCheat())
        {
            return true;
        }
        CraftingStation station = player.GetCurrentCraftingStation();
        Recipe recipe = ObjectDB.instance.GetRecipe(item);
        return station != null && recipe != null && recipe.m_craftingStation != null && recipe.m_craftingStation.m_name == station.m_name;
    }

    /// <summary>A click on a grid stack picks it up to drag it (it stays in its inventory).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSelectedItem(InventoryGrid grid, ItemDrop.ItemData item, Vector2i pos, InventoryGrid.Modifier mod)
    {
        // Only the item is stored, and grid, pos and mod are ignored, while the game moves, splits
        // or swaps stacks on such a click.
        _dragItem = item;
    }
}
