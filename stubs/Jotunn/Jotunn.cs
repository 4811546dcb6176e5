// Stand-in for Jotunn's registries: mods register items and prefabs, ModRegistry and ModQuery report them with their mod.
using System.Collections.Generic;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Jotunn.Entities
{
    /// <summary>An item prefab a mod registered.</summary>
    public class CustomItem
    {
        public GameObject ItemPrefab { get; }
        public BepInPlugin SourceMod { get; }

        public CustomItem(GameObject itemPrefab, BepInPlugin sourceMod)
        {
            ItemPrefab = itemPrefab;
            SourceMod = sourceMod;
        }
    }

    /// <summary>Any other prefab a mod registered.</summary>
    public class CustomPrefab
    {
        public GameObject Prefab { get; }
        public BepInPlugin SourceMod { get; }

        public CustomPrefab(GameObject prefab, BepInPlugin sourceMod)
        {
            Prefab = prefab;
            SourceMod = sourceMod;
        }
    }
}

namespace Jotunn.Managers
{
    /// <summary>Where mods register their items.</summary>
    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        internal readonly List<CustomItem> Items = new List<CustomItem>();

        public bool AddItem(CustomItem item)
        {
            Items.Add(item);
            ModQuery.Record(item.ItemPrefab, item.SourceMod);
            return true;
        }
    }

    /// <summary>Where mods register other prefabs.</summary>
    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        internal readonly List<CustomPrefab> Prefabs = new List<CustomPrefab>();

        public void AddPrefab(CustomPrefab prefab)
        {
            Prefabs.Add(prefab);
            ModQuery.Record(prefab.Prefab, prefab.SourceMod);
        }
    }
}

namespace Jotunn.Utils
{
    /// <summary>A prefab with the mod that brought it.</summary>
    public interface IModPrefab
    {
        GameObject Prefab { get; }
        BepInPlugin SourceMod { get; }
    }

    /// <summary>What the managers hold.</summary>
    public static class ModRegistry
    {
        public static IEnumerable<CustomItem> GetItems() => ItemManager.Instance.Items;
        public static IEnumerable<CustomPrefab> GetPrefabs() => PrefabManager.Instance.Prefabs;
    }

    /// <summary>Prefabs added while it was enabled, with their mod.</summary>
    public static class ModQuery
    {
        private static bool _enabled;
        private static readonly List<IModPrefab> _prefabs = new List<IModPrefab>();

        public static void Enable() { _enabled = true; }

        public static IEnumerable<IModPrefab> GetPrefabs() => _prefabs;

        internal static void Record(GameObject prefab, BepInPlugin mod)
        {
            if (_enabled) _prefabs.Add(new ModPrefab { Prefab = prefab, SourceMod = mod });
        }

        private sealed class ModPrefab : IModPrefab
        {
            public GameObject Prefab { get; set; }
            public BepInPlugin SourceMod { get; set; }
        }
    }
}
