// Stand-in for the game's character classes: Player, PlayerController, Skills, MessageHud.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The player's skills and their levels.</summary>
public class Skills
{
    private readonly Dictionary<SkillType, float> _levels = new Dictionary<SkillType, float>();

    /// <summary>Every skill.</summary>
    public enum SkillType
    {
        None, Swords, Knives, Clubs, Polearms, Spears, Blocking, Axes, Bows, ElementalMagic, BloodMagic,
        Unarmed, Pickaxes, WoodCutting, Crossbows, Jump, Sneak, Run, Swim, Fishing, Cooking, Farming,
        Crafting, Ride, All
    }

    public void RaiseSkill(SkillType skill, float value)
    {
        _levels[skill] = GetSkillLevel(skill) + value;
    }

    public float GetSkillLevel(SkillType skill)
    {
        return _levels.TryGetValue(skill, out float level) ? level : 0f;
    }
}

/// <summary>Where a message shows on screen.</summary>
public class MessageHud
{
    /// <summary>Message positions.</summary>
    public enum MessageType
    {
        TopLeft = 1,
        Center = 2
    }
}

/// <summary>The character: inventory, knowledge, skills, messages.</summary>
public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
    // known recipes by item name, and known pieces by piece name
    public HashSet<string> m_knownRecipes = new HashSet<string>();
    // known materials by item name
    public HashSet<string> m_knownMaterial = new HashSet<string>();
    public Skills m_skills = new Skills();
    // messages shown so far, localized, with their position
    public List<string> m_messages = new List<string>();
    private Inventory _inventory = new Inventory("Inventory", 8, 4);
    // the no-cost cheat
    public bool m_noPlacementCost;
    private CraftingStation _currentStation;

    /// <summary>The character has entered the world as the local player.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned()
    {
        m_localPlayer = this;
    }

    public Inventory GetInventory()
    {
        return _inventory;
    }

    public CraftingStation GetCurrentCraftingStation()
    {
        return _currentStation;
    }

    public void SetCraftingStation(CraftingStation station)
    {
        _currentStation = station;
    }

    public bool NoCostCheat()
    {
        return m_noPlacementCost;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownRecipe(Recipe recipe)
    {
        m_knownRecipes.Add(recipe.m_item.m_itemData.m_shared.m_name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownPiece(Piece piece)
    {
        m_knownRecipes.Add(piece.m_name);
    }

    public bool IsRecipeKnown(string name)
    {
        return m_knownRecipes.Contains(name);
    }

    public bool IsKnownMaterial(string name)
    {
        return m_knownMaterial.Contains(name);
    }

    /// <summary>Learns the item as a material, then every recipe whose resources are all known materials.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddKnownItem(ItemDrop.ItemData item)
    {
        m_knownMaterial.Add(item.m_shared.m_name);
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (!recipe.m_enabled || recipe.m_item == null || IsRecipeKnown(recipe.m_item.m_itemData.m_shared.m_name))
            {
                continue;
            }
            bool all = true;
            foreach (Piece.Requirement res in recipe.m_resources)
            {
                all &= res.m_resItem != null && IsKnownMaterial(res.m_resItem.m_itemData.m_shared.m_name);
            }
            if (all)
            {
                AddKnownRecipe(recipe);
            }
        }
    }

    /// <summary>Known, enabled recipes made at the current station (or anywhere, without a station).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GetAvailableRecipes(ref List<Recipe> available)
    {
        available.Clear();
        foreach (Recipe recipe in ObjectDB.instance.m_recipes)
        {
            if (!recipe.m_enabled || recipe.m_item == null || !IsRecipeKnown(recipe.m_item.m_itemData.m_shared.m_name))
            {
                continue;
            }
            if (recipe.m_craftingStation == null
                || _currentStation != null && recipe.m_craftingStation.m_name == _currentStation.m_name)
            {
                available.Add(recipe);
            }
        }
    }

    /// <summary>Whether the inventory holds every resource times amount (discover is not used here).</summary>
    public bool HaveRequirements(Recipe piece, bool discover, int qualityLevel, int amount)
    {
        foreach (Piece.Requirement res in piece.m_resources)
        {
            if (_inventory.CountItems(res.m_resItem.m_itemData.m_shared.m_name) < res.GetAmount(qualityLevel) * amount)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>Takes the resources for amount crafts at that quality level.</summary>
    public void ConsumeResources(Piece.Requirement[] requirements, int qualityLevel, int amount)
    {
        foreach (Piece.Requirement res in requirements)
        {
            _inventory.RemoveItems(res.m_resItem.m_itemData.m_shared.m_name, res.GetAmount(qualityLevel) * amount);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        string text = Localization.instance.Localize(msg) + (amount > 0 ? " x" + amount : "");
        m_messages.Add(text + " (" + type + ")");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RaiseSkill(Skills.SkillType skill, float value = 1f)
    {
        m_skills.RaiseSkill(skill, value);
    }
}

/// <summary>Turns input into the character's movement.</summary>
public class PlayerController : MonoBehaviour
{
    /// <summary>Whether input may drive the character: only the local player's.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool TakeInput()
    {
        return Player.m_localPlayer != null && Player.m_localPlayer.gameObject == gameObject;
    }
}
