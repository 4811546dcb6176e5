/*
 * Unit tests for tab classification: which tab a recipe goes to, which tabs a station offers, what
 * kind a station is, how food is sorted and how an item's mod is found. The constructor loads a
 * fixed rule set and empties the classification, mod-source and station caches. The Vanilla helper
 * captures a snapshot that marks items as the game's own, and in these tests an item left out of
 * it is treated as a mod item. All tests share static state: the current rules, the caches, the
 * snapshot, the config root and the plug-in list. They therefore sit in one xUnit collection,
 * which keeps them from running in parallel.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Stations;
using UnityEngine;
using Xunit;
using Type = ItemDrop.ItemData.ItemType;
using Skill = Skills.SkillType;

namespace Brimevel.TabSecret.Tests
{
    /// <summary>
    /// The mod-source test registers this plug-in by hand in Chainloader.PluginInfos, so a
    /// component from this test assembly can be traced to the name OtherMod.
    /// </summary>
    [BepInPlugin("test.othermod", "OtherMod", "1.0")]
    public sealed class OtherModPlugin : BaseUnityPlugin
    {
    }

    /// <summary>A component of another plug-in's assembly, as a mod puts on its items.</summary>
    public sealed class OtherModComponent : MonoBehaviour
    {
    }

    [Collection("Static state")]
    public class ClassificationTests
    {
        /// <summary>
        /// The rules have three vanilla tabs and one modded-station tab keyed by item type, and
        /// item overrides by prefab name. Knife* matches by prefix, and mod:Zeta and mod:alpha name
        /// mod tabs. A skill override sends Pickaxes to tools. The cooking rules name the Cooking
        /// skill, add oven and remove cauldron as cooking stations, and set a food share of 0.75.
        /// </summary>
        private const string Rules = @"{
            ""vanillaTabs"": [ { ""key"": ""weapons"", ""order"": 10, ""itemTypes"": [""OneHandedWeapon""] },
                               { ""key"": ""tools"", ""order"": 20, ""itemTypes"": [""Tool""] },
                               { ""key"": ""materials"", ""order"": 30, ""itemTypes"": [""Material""] } ],
            ""moddedStationTabs"": [ { ""key"": ""gear"", ""order"": 10, ""itemTypes"": [""OneHandedWeapon""] } ],
            ""itemOverrides"": [ { ""tab"": ""tools"", ""prefabs"": [""Knife*""] },
                                 { ""tab"": ""mod:Zeta"", ""prefabs"": [""ZetaThing""] },
                                 { ""tab"": ""mod:alpha"", ""prefabs"": [""AlphaThing""] },
                                 { ""tab"": ""mods"", ""prefabs"": [""LooseThing""] } ],
            ""skillOverrides"": [ { ""tab"": ""tools"", ""skills"": [""Pickaxes""] } ],
            ""cookingSkills"": [""Cooking""],
            ""cookingStations"": { ""add"": [""oven""], ""remove"": [""cauldron""] },
            ""cookingThreshold"": 0.75 }";

        /// <summary>
        /// xUnit builds a new instance for every test, so this runs before each one. The rules are
        /// set first and the caches emptied after, so no result classified under another test's
        /// rules survives.
        /// </summary>
        public ClassificationTests()
        {
            RuleSet.Current = RuleSet.Parse(Rules);
            ClassificationCache.Clear();
            ModSourceResolver.ClearCache();
            StationResolver.ClearCache();
        }

        /// <summary>Recipes of these items, all counted as the game's own.</summary>
        private static List<Recipe> Vanilla(params ItemDrop[] items)
        {
            List<Recipe> recipes = new List<ItemDrop>(items).ConvertAll(i => Make.Recipe(i));
            VanillaSnapshot.CaptureItems(Make.Db(recipes.ToArray()));
            return recipes;
        }

        [Fact]
        public void RuleEnginePrecedenceCookingModOverrideSkillTypeFallback()
        {
            List<Recipe> r = Vanilla(
                Make.Item("KnifeCopper", Type.OneHandedWeapon, Skill.Knives),
                Make.Item("PickaxeBig", Type.TwoHandedWeapon, Skill.Pickaxes),
                Make.Item("Sword", Type.OneHandedWeapon, Skill.Swords),
                Make.Item("Trophy", Type.Trophy));
            // KnifeStew is left out of the snapshot, so it counts as a mod item with no known mod.
            // Its name also matches the Knife* override.
            Recipe modFood = Make.Recipe(Make.Item("KnifeStew", Type.Consumable, food: 30f, stamina: 10f));

            // At a cooking station, food sorting comes before every other rule: food 30 against
            // stamina 10 gives health.
            Assert.Equal("health", RuleEngine.Classify(modFood, StationKind.Cooking));
            // At a vanilla station the mod rule comes before the Knife* override, so the item
            // lands in mods.
            Assert.Equal("mods", RuleEngine.Classify(modFood, StationKind.Vanilla));
            // KnifeCopper is a one-handed weapon, but the Knife* override sends it to tools ahead
            // of its type.
            Assert.Equal("tools", RuleEngine.Classify(r[0], StationKind.Vanilla));
            // PickaxeBig has no prefab override, and its Pickaxes skill takes it to tools.
            Assert.Equal("tools", RuleEngine.Classify(r[1], StationKind.Vanilla));
            Assert.Equal("weapons", RuleEngine.Classify(r[2], StationKind.Vanilla));
            // The same sword at a modded station is judged by moddedStationTabs, where
            // OneHandedWeapon means gear.
            Assert.Equal("gear", RuleEngine.Classify(r[2], StationKind.Modded));
            // Trophy matches no tab, override or skill, so it falls back to other.
            Assert.Equal("other", RuleEngine.Classify(r[3], StationKind.Vanilla));
        }

        [Fact]
        public void RuleEngineCachesUntilCleared()
        {
            Recipe sword = Vanilla(Make.Item("Sword", Type.OneHandedWeapon))[0];
            Assert.Equal("weapons", RuleEngine.Classify(sword, StationKind.Vanilla));
            RuleSet.Current = RuleSet.Parse("{}");
            // Swapping the rules alone changes nothing, because the cached tab is returned.
            Assert.Equal("weapons", RuleEngine.Classify(sword, StationKind.Vanilla));
            ClassificationCache.Clear();
            // Once the cache is cleared, the empty rule set has no tabs, so the sword falls back
            // to other.
            Assert.Equal("other", RuleEngine.Classify(sword, StationKind.Vanilla));
        }

        [Fact]
        public void TabSetOrderNewAllConfiguredUnknownModTabsThenModsOnce()
        {
            List<Recipe> r = Vanilla(
                Make.Item("ZetaThing", Type.Misc), Make.Item("LooseThing", Type.Misc), Make.Item("Trophy", Type.Trophy),
                Make.Item("Pick", Type.Tool), Make.Item("AlphaThing", Type.Misc), Make.Item("Sword", Type.OneHandedWeapon),
                Make.Item("Ore", Type.Material));
            // Marked as upgrade-only, the Ore recipe adds no tab, so materials is missing below
            // although Ore is a Material.
            r[6].m_noCraftOnlyUpgrade = true;

            List<TabDefinition> tabs = TabSetBuilder.Build(r, StationKind.Vanilla, true);

            // The expected order is new and all first, then the configured tabs that have recipes
            // by their order value (weapons 10, tools 20), then other. The mod tabs follow, sorted
            // by name ignoring case, so alpha comes before Zeta, which ordinal order would
            // reverse. mods comes last, filled by LooseThing's override.
            Assert.Equal(new[] { "new", "all", "weapons", "tools", "other", "mod:alpha", "mod:Zeta", "mods" },
                tabs.ConvertAll(t => t.Key));
            // A mod tab's title is its key without the mod: prefix.
            Assert.Equal("Zeta", tabs[6].Title);
            // With the last argument false, the same list comes back without new.
            Assert.Equal(new[] { "all", "weapons", "tools", "other", "mod:alpha", "mod:Zeta", "mods" },
                TabSetBuilder.Build(r, StationKind.Vanilla, false).ConvertAll(t => t.Key));
        }

        [Fact]
        public void StationKindRemoveOverAddOverSkillOverFoodShare()
        {
            // The cauldron has the Cooking skill but is on the remove list.
            CraftingStation cauldron = Make.Station("cauldron", Skill.Cooking);
            // The oven has no skill but is on the add list.
            CraftingStation oven = Make.Station("oven");
            CraftingStation fire = Make.Station("fire", Skill.Cooking);
            CraftingStation table = Make.Station("table");
            CraftingStation bench = Make.Station("bench");
            // modbench is left out of the station snapshot below, which makes it modded.
            CraftingStation modded = Make.Station("modbench");
            var recipes = new List<Recipe>();
            for (int i = 0; i < 4; i++)
            {
                // table: 3 food recipes of 4 (0.75, the threshold); bench: 2 of 4
                recipes.Add(Make.Recipe(Make.Item("T" + i, i < 3 ? Type.Consumable : Type.Material, food: 10f), table));
                recipes.Add(Make.Recipe(Make.Item("B" + i, i < 2 ? Type.Consumable : Type.Material, food: 10f), bench));
            }
            // The recipes go into the object database so the resolver can count each station's
            // food share.
            Make.Db(recipes.ToArray());
            VanillaSnapshot.CaptureStations(new List<GameObject> { cauldron.gameObject, oven.gameObject, fire.gameObject, table.gameObject, bench.gameObject });

            // The remove list wins over the Cooking skill.
            Assert.Equal(StationKind.Vanilla, StationResolver.Resolve(cauldron).Kind);
            // The add list makes a station without a skill count as cooking.
            Assert.Equal(StationKind.Cooking, StationResolver.Resolve(oven).Kind);
            Assert.Equal(StationKind.Cooking, StationResolver.Resolve(fire).Kind);
            // 3 of 4 is exactly 0.75, so reaching the threshold counts as cooking.
            Assert.Equal(StationKind.Cooking, StationResolver.Resolve(table).Kind);
            // 2 of 4 is 0.5, under the threshold.
            Assert.Equal(StationKind.Vanilla, StationResolver.Resolve(bench).Kind);
            Assert.Equal(StationKind.Modded, StationResolver.Resolve(modded).Kind);
            // A null station gives null rather than a result.
            Assert.Null(StationResolver.Resolve(null));
        }

        [Fact]
        public void FoodSorterPicksTheLeadingStat()
        {
            // Any eitr wins, even 1 against food 10.
            Assert.Equal("eitr", FoodSorter.Sort(Make.Recipe(Make.Item("a", Type.Consumable, food: 10f, stamina: 5f, eitr: 1f))));
            Assert.Equal("health", FoodSorter.Sort(Make.Recipe(Make.Item("b", Type.Consumable, food: 20f, stamina: 5f))));
            Assert.Equal("stamina", FoodSorter.Sort(Make.Recipe(Make.Item("c", Type.Consumable, food: 5f, stamina: 20f))));
            // A tie between food and stamina gives other.
            Assert.Equal("other", FoodSorter.Sort(Make.Recipe(Make.Item("d", Type.Consumable, food: 20f, stamina: 20f))));
            // Only consumables are sorted: a Material with food still gives other.
            Assert.Equal("other", FoodSorter.Sort(Make.Recipe(Make.Item("e", Type.Material, food: 20f))));
            Assert.False(FoodSorter.IsFood(null));
        }

        [Fact]
        public void ModSourceLongestPrefixIgnoringCaseThenAssemblyAndUnknownIsCached()
        {
            // A fresh temp folder per run keeps mods.json from leaking between runs.
            string root = Path.Combine(Path.GetTempPath(), "tabsecret-unit-" + System.Guid.NewGuid().ToString("N"));
            Paths.SetRoot(root);
            string mods = Path.Combine(Paths.ConfigPath, "TabSecret", "mods.json");
            Directory.CreateDirectory(Path.GetDirectoryName(mods));
            // There are two overrides, where Ax is a prefix of axrune and the keys differ in case.
            File.WriteAllText(mods, "{ \"Ax\": \"Short\", \"axrune\": \"Long\" }");
            // the overrides are read once per session
            typeof(ModSourceResolver).GetField("_overrides", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            OtherModPlugin plugin = new GameObject("other").AddComponent<OtherModPlugin>();
            // Registering the plug-in's info under its GUID lets the resolver map this test
            // assembly to OtherMod.
            Chainloader.PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;

            ItemDrop vanilla = Vanilla(Make.Item("AxVanilla", Type.Tool))[0].m_item;
            ItemDrop loose = Make.Item("Loose", Type.Misc);

            // An item from the snapshot gets null whatever its name: AxVanilla matches Ax but is
            // the game's own.
            Assert.Null(ModSourceResolver.GetModName(vanilla));
            // AXRUNESword matches both keys when case is ignored, and the longer key axrune wins.
            Assert.Equal("Long", ModSourceResolver.GetModName(Make.Item("AXRUNESword", Type.Misc)));
            // AxeOther matches only Ax.
            Assert.Equal("Short", ModSourceResolver.GetModName(Make.Item("AxeOther", Type.Misc)));
            Assert.Equal(ModSourceResolver.Unknown, ModSourceResolver.GetModName(loose));
            // A component from the registered plug-in's assembly is added, but the Unknown result
            // is already cached.
            loose.gameObject.AddComponent<OtherModComponent>();
            Assert.Equal(ModSourceResolver.Unknown, ModSourceResolver.GetModName(loose));
            ModSourceResolver.ClearCache();
            // After the cache is cleared, the component's assembly names the mod.
            Assert.Equal("OtherMod", ModSourceResolver.GetModName(loose));
        }

        [Fact]
        public void MissingModsFileIsCreatedEmpty()
        {
            // The new root has no mods.json, and the overrides are reset so the file is looked for
            // again.
            Paths.SetRoot(Path.Combine(Path.GetTempPath(), "tabsecret-unit-" + System.Guid.NewGuid().ToString("N")));
            typeof(ModSourceResolver).GetField("_overrides", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // The snapshot holds only Sword, so NewThing is not one of the game's items.
            Vanilla(Make.Item("Sword", Type.OneHandedWeapon));
            Assert.Equal(ModSourceResolver.Unknown, ModSourceResolver.GetModName(Make.Item("NewThing", Type.Misc)));
            // The lookup created the missing file, holding an empty JSON object.
            Assert.Equal("{\n}\n", File.ReadAllText(Path.Combine(Paths.ConfigPath, "TabSecret", "mods.json")));
        }
    }
}
