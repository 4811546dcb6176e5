/*
 * Exercises the JSON reader and the rule set built on it. JsonLite.Parse turns text into
 * dictionaries, lists, doubles, strings, bools and null, and its getters fall back instead of
 * throwing. RuleSet.Parse reads those trees into sorted tab lists, a type-to-tab map, overrides
 * and cooking station lists, while RuleSet.Load fills RuleSet.Current from the built-in rules.
 * Both classes join the "Static state" collection, so xUnit never runs them in parallel with other
 * tests that touch shared static data.
 */
using System.Collections.Generic;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Core;
using Xunit;

namespace Brimevel.TabSecret.Tests
{
    [Collection("Static state")]
    public class JsonLiteTests
    {
        [Fact]
        public void ParsesNestingEscapesAndNumbers()
        {
            var root = (Dictionary<string, object>)JsonLite.Parse(
                "{ \"a\": [1, -2.5e1, {\"b\": null}], \"s\": \"q\\\"\\\\\\n\\u0041\", \"t\": true, \"f\": false }");
            List<object> a = JsonLite.GetList(root, "a");
            Assert.Equal(1.0, a[0]);
            // -2.5e1 checks sign and exponent together: -2.5 × 10 = -25.
            Assert.Equal(-25.0, a[1]);
            Assert.Null(((Dictionary<string, object>)a[2])["b"]);
            Assert.Equal("q\"\\\nA", JsonLite.GetString(root, "s", null));
            Assert.Equal(true, root["t"]);
            Assert.Equal(false, root["f"]);
        }

        /// <summary>
        /// Each case is cut short, misses a colon, has a trailing comma, leaves a string open,
        /// trails extra text, is a bare word or is empty. Parse answers null for all of them rather
        /// than throwing.
        /// </summary>
        [Theory]
        [InlineData("{\"a\": 1")]
        [InlineData("{\"a\" 1}")]
        [InlineData("[1, 2,]")]
        [InlineData("\"open")]
        [InlineData("{} extra")]
        [InlineData("nope")]
        [InlineData("")]
        public void MalformedTextGivesNull(string json)
        {
            Assert.Null(JsonLite.Parse(json));
        }

        [Fact]
        public void GettersAnswerFallbackForMissingKeyWrongTypeOrNullObject()
        {
            // "n" holds a string and "o" a number, so each getter is asked for the wrong type and
            // must return its fallback. GetList and GetObject take no fallback and answer null
            // instead, and a null object behaves like a missing key.
            var root = (Dictionary<string, object>)JsonLite.Parse("{\"n\": \"text\", \"o\": 3}");
            Assert.Equal(7.0, JsonLite.GetNumber(root, "n", 7));
            Assert.Equal("x", JsonLite.GetString(root, "o", "x"));
            Assert.Null(JsonLite.GetList(root, "missing"));
            Assert.Null(JsonLite.GetObject(root, "o"));
            Assert.Equal(2.0, JsonLite.GetNumber(null, "n", 2));
            Assert.Null(JsonLite.GetList(null, "a"));
        }
    }

    [Collection("Static state")]
    public class RuleSetParseTests
    {
        [Fact]
        public void EmptyObjectKeepsDefaultsAndEmptySections()
        {
            // An empty object still counts as loaded, keeps the default threshold 0.6 and fallback
            // tab "other", and leaves every list empty rather than null.
            RuleSet rules = RuleSet.Parse("{}");
            Assert.True(rules.Loaded);
            Assert.Equal(0.6f, rules.CookingThreshold);
            Assert.Equal("other", rules.FallbackTab);
            Assert.Empty(rules.VanillaTabs);
            Assert.Empty(rules.CookingStationsAdd);
            Assert.Empty(rules.ItemOverrides);
        }

        [Fact]
        public void NonObjectRootThrows()
        {
            // An array root is rejected with FormatException, whereas JsonLite reports bad text
            // with null.
            Assert.Throws<System.FormatException>(() => RuleSet.Parse("[1]"));
        }

        [Fact]
        public void TabsSortByOrderAndFirstTabOfAnItemTypeWins()
        {
            // "late" has no order and gets 1000, so it sorts after 10 and 20. The entry with order
            // 5 has no key and is dropped entirely, so its Tool type never reaches the type map.
            RuleSet rules = RuleSet.Parse(@"{ ""vanillaTabs"": [
                { ""key"": ""late"", ""itemTypes"": [""Bow""] },
                { ""key"": ""b"", ""order"": 20, ""itemTypes"": [""Bow"", ""Shield""] },
                { ""order"": 5, ""itemTypes"": [""Tool""] },
                { ""key"": ""a"", ""order"": 10, ""itemTypes"": [""Shield""] } ] }");
            Assert.Equal(new[] { "a", "b", "late" }, rules.VanillaTabs.ConvertAll(t => t.Key));
            Assert.Equal(1000, rules.VanillaTabs[2].Order);
            // file order decides the type map, not the sorted order
            Assert.Equal("late", rules.VanillaTypeToTab["Bow"]);
            // Shield is claimed by "b", which comes before "a" in the file even though "a" sorts
            // first.
            Assert.Equal("b", rules.VanillaTypeToTab["Shield"]);
            Assert.False(rules.VanillaTypeToTab.ContainsKey("Tool"));
        }

        [Fact]
        public void OverridesWithoutTabAreSkippedAndSkillRulesExpandPerSkill()
        {
            // The first entry of each override list has no tab and is skipped. Prefab patterns
            // match without regard to case, and a trailing * matches a prefix: axeBronze fits
            // Axe*, HOE fits Hoe, and Hoe2 fits neither.
            RuleSet rules = RuleSet.Parse(@"{
                ""itemOverrides"": [ { ""prefabs"": [""X""] }, { ""tab"": ""tools"", ""prefabs"": [""Axe*"", ""Hoe""] } ],
                ""skillOverrides"": [ { ""skills"": [""Swords""] }, { ""tab"": ""tools"", ""skills"": [""Pickaxes"", ""Axes""], ""itemTypes"": [""Tool""] } ],
                ""cookingStations"": { ""add"": [""grill""] } }");
            Assert.Equal(2, rules.ItemOverrides.Count);
            Assert.Equal("tools", rules.MatchOverride("axeBronze"));
            Assert.Equal("tools", rules.MatchOverride("HOE"));
            Assert.Null(rules.MatchOverride("Hoe2"));
            // The tabbed skill rule lists two skills and is kept as one entry per skill. Its
            // itemTypes restrict the match, so Axes on a TwoHandedWeapon gives null, and the
            // tabless Swords rule was never kept.
            Assert.Equal(2, rules.SkillOverrides.Count);
            Assert.Equal("tools", rules.MatchSkill("axes", "Tool"));
            Assert.Null(rules.MatchSkill("Axes", "TwoHandedWeapon"));
            Assert.Null(rules.MatchSkill("Swords", "Tool"));
            // Only "add" is given, so the remove list stays empty.
            Assert.Equal(new[] { "grill" }, rules.CookingStationsAdd);
            Assert.Empty(rules.CookingStationsRemove);
        }

        [Fact]
        public void BuiltInRulesLoadWithEveryVanillaTab()
        {
            // The expected key lists fix the display order of the vanilla and cooking tabs. The
            // built-in rules also send Pickaxes on a two-handed weapon to tools.
            Assert.True(RuleSet.Load());
            RuleSet rules = RuleSet.Current;
            Assert.Equal(new[] { "weapons", "ammo", "shields", "armor", "capes", "tools", "accessories", "materials", "consumables" },
                rules.VanillaTabs.ConvertAll(t => t.Key));
            Assert.Equal(new[] { "health", "stamina", "eitr", "other" }, rules.CookingTabs.ConvertAll(t => t.Key));
            Assert.Equal("tools", rules.MatchSkill("Pickaxes", "TwoHandedWeapon"));
        }
    }
}
