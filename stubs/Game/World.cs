// Stand-in for the game's world databases: ObjectDB, ZNetScene, CraftingStation, EffectList, ZoneSystem, GlobalKeys.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>The item prefabs and recipes of the game.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake()
    {
        instance = this;
    }

    public GameObject GetItemPrefab(string name)
    {
        return m_items.Find(go => go != null && go.name == name);
    }

    /// <summary>The first enabled recipe that makes this item.</summary>
    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        return m_recipes.Find(r => r.m_enabled && r.m_item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name);
    }

    /// <summary>Takes over the items and recipes of another database.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_recipes = new List<Recipe>(other.m_recipes);
    }
}

/// <summary>The scene's prefab list, stations among them.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
    }
}

/// <summary>Effects played at a spot (here: their prefabs are instantiated there).</summary>
public class EffectList
{
    public GameObject[] m_effectPrefabs = new GameObject[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1)
    {
        GameObject[] created = new GameObject[m_effectPrefabs.Length];
        for (int i = 0; i < created.Length; i++)
        {
            created[i] = Object.Instantiate(m_effectPrefabs[i], baseParent);
            created[i].transform.position = basePos;
        }
        return created;
    }
}

/// <summary>A crafting station the player can stand at.</summary>
public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
    public Skills.SkillType m_craftingSkill = Skills.SkillType.Crafting;
    public EffectList m_repairItemDoneEffects = new EffectList();

    /// <summary>No range, roof or fire rules here: any player may use it.</summary>
    public bool CheckUsable(Player player, bool showMessage)
    {
        return player != null;
    }
}

/// <summary>World-wide switches.</summary>
public enum GlobalKeys
{
    NoCraftCost
}

/// <summary>The world: holds the global keys.</summary>
public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    private readonly HashSet<GlobalKeys> _globalKeys = new HashSet<GlobalKeys>();

    private void Awake()
    {
        instance = this;
    }

    public bool GetGlobalKey(GlobalKeys key)
    {
        return _globalKeys.Contains(key);
    }

    public void SetGlobalKey(GlobalKeys key)
    {
        _globalKeys.Add(key);
    }
}
