/*
 * End-to-end tests that play scripts through GameRun with the plug-in loaded. They check its log
 * output, the settings file it writes and the screens captured by each show command. Every script
 * starts with World, then adds its own items, stations and recipes. After start it drives the game
 * with commands such as open, click, type, give, wait, craft and relog. run.Shows holds one screen
 * per show, in order. Settings are passed as INI-style text using the same section and key names
 * the settings file is written with.
 */
using System.IO;
using Xunit;

namespace Brimevel.TabSecret.Tests
{
    /// <summary>One test per job: a script played through the runner with the plug-in loaded by the chainloader.</summary>
    public class JobTests
    {
        /// <summary>
        /// Club, Bow and Arrow are known before start, while Cape and Nail have recipes but are not
        /// known, so later tests can teach them. Stone feeds only Cape and Iron only Nail, which
        /// the chest test relies on.
        /// </summary>
        private const string World = @"
item Wood Material stack=50
item Stone Material stack=50 weight=2
item Feather Material stack=50 weight=0.1
item Club OneHandedWeapon skill=Clubs durability=100
item Bow Bow skill=Bows durability=100
item Arrow Ammo stack=100
item Cape Shoulder
item Iron Material stack=50 weight=5
item Nail Material stack=50
station workbench name=Workbench
recipe Club workbench Wood:5
recipe Bow workbench Wood:10
recipe Arrow workbench Wood:1 amount=20
recipe Cape workbench Stone:2
recipe Nail workbench Iron:1
know Club
know Bow
know Arrow
";

        /// <summary>
        /// A run that does not exit with 0 fails the test, with the whole output as the message, so
        /// every job test can read Shows without checking.
        /// </summary>
        private static GameRun Play(string script, string settings = null)
        {
            GameRun run = GameRun.Play(World + script, settings);
            Assert.True(run.ExitCode == 0, run.Output);
            return run;
        }

        [Fact]
        public void StartLoadsThePluginWritesItsSettingsAndBuildsTheCraftingControls()
        {
            // VerboseLog is turned on so the loading steps are logged.
            GameRun run = Play("start\nopen workbench\nshow\n", "[Debug]\nVerboseLog = true\n");
            Assert.Contains("Loading [TabSecret 1.0.0]", run.Output);
            Assert.Contains("Translations loaded: 13 of 13 files", run.Output);
            Assert.Contains("Classification rules loaded (embedded): 9 tabs, 5 modded-station tabs", run.Output);
            Assert.Contains("PlayerController.TakeInput patched", run.Output);
            Assert.Contains("Patches applied", run.Output);
            // Keys absent from the given settings are written with their defaults, beside the one
            // that was given.
            string cfg = File.ReadAllText(run.SettingsFile);
            foreach (string key in new[] { "RepairAll = true", "ChestLearning = true", "DebounceSeconds = 0.12", "VerboseLog = true",
                "SortButton = true", "ProtectHotbar = true", "AltTrash = true", "DumpEnabled = false", "DumpKey = F8" })
                Assert.Contains(key, cfg);
            // Each screen line reads as element name, its parts in brackets, then its text in
            // quotes.
            string screen = run.Shows[0];
            Assert.Contains("TabSecret_SearchField (input, image) \"\"", screen);
            Assert.Contains("Placeholder (text) \"Search...\"", screen);
            Assert.Contains("TabSecret_CategoryButton (button, image)", screen);
            Assert.Contains("TabSecret_QuantityField (input, image) \"1\"", screen);
            Assert.Contains("TabSecret_SortPlayer (button, image)", screen);
        }

        [Fact]
        public void CategoriesListTheTabsPresentAndFilterTheRecipes()
        {
            // The three food values of Stew, Mead and Soup each lead in a different stat, so all
            // three food tabs can show. The cauldron has the Cooking skill, and Mod_Bench is a
            // mod's station that also gets recipes for Club and Cape.
            GameRun run = Play(@"
item Stew Consumable food=30,10,0
item Mead Consumable food=5,20,0
item Soup Consumable food=10,5,20
station cauldron name=Cauldron skill=Cooking
station modbench name=Mod_Bench mod
recipe Stew cauldron Wood:1
recipe Mead cauldron Wood:1
recipe Soup cauldron Wood:1
recipe Club modbench Wood:5
recipe Cape modbench Wood:5
know Cape
know Stew
know Mead
know Soup
start
open workbench
click TabSecret_CategoryButton
show
click Weapons
show
close
open cauldron
click TabSecret_CategoryButton
show
close
open modbench
click TabSecret_CategoryButton
show
");
            string[] s = run.Shows;
            Assert.Contains("TabSecret_Category_all (button", s[0]);
            // Cape is known in this script, so the Capes tab appears; no tool item exists, so
            // there is no tools tab.
            Assert.Contains("Text (text) \"Capes\"", s[0]);
            Assert.DoesNotContain("TabSecret_Category_tools", s[0]);
            // While the category list is open, no recipe lines are shown.
            Assert.DoesNotContain("recipe: ", s[0].Replace("recipe_name", ""));
            // Weapons holds Club and Bow, while Arrow's Ammo type is not in it.
            Assert.Contains("recipe: Club\nrecipe: Bow\n", s[1]);
            Assert.DoesNotContain("recipe: Arrow", s[1]);
            Assert.Contains("Text (text) \"Weapons\"", s[1]);
            foreach (string tab in new[] { "health", "stamina", "eitr" })
                Assert.Contains("TabSecret_Category_" + tab + " (button", s[2]);
            // At the cooking station, food is split into health, stamina and eitr rather than one
            // consumables tab.
            Assert.DoesNotContain("TabSecret_Category_consumables", s[2]);
            // At the modded station the modded-station tabs apply, and Cape comes under armor
            // rather than capes.
            Assert.Contains("TabSecret_Category_armor (button", s[3]);
            Assert.DoesNotContain("TabSecret_Category_capes", s[3]);
        }

        [Fact]
        public void SearchFiltersAfterTheDebounceAndHoldsTheCharacterWhileTyping()
        {
            // bo is typed into the search field, then Wood is given while the field still has
            // focus.
            GameRun run = Play(@"
start
give Wood 40
open workbench
type TabSecret_SearchField bo
move
give Wood 5
show
wait 0.2
show
key Escape
move
show
");
            string[] s = run.Shows;
            // Movement is refused while the search field has focus.
            Assert.Contains("move: no\n", run.Output);
            // Right after typing, the debounce has not passed, so all three recipes still show.
            Assert.Contains("recipe: Club\nrecipe: Bow\nrecipe: Arrow\n", s[0]);
            // vanilla Update is skipped while the field has focus: the counts stay as they were
            Assert.Contains("requires: Wood 40/", s[0]);
            // After 0.2 s the filter bo leaves only Bow.
            Assert.Contains("recipe: Bow\n", s[1]);
            Assert.DoesNotContain("recipe: Club", s[1]);
            Assert.Contains("move: yes\n", run.Output);
            // Escape takes focus from the field, and movement works again.
            Assert.DoesNotContain("focus: TabSecret_SearchField", s[2]);
            // 45 is the 40 plus the 5 given while typing, now counted; 10 is Bow's wood cost.
            Assert.Contains("requires: Wood 45/10", s[2]);
        }

        [Fact]
        public void ModItemsLandInTheirModsTabWithModsJsonAheadOfJotunnAndUnknownInModsOnce()
        {
            // Create sets up the config folder first, so mods.json can be written before Again
            // plays the script.
            GameRun run = GameRun.Create();
            Directory.CreateDirectory(Path.Combine(run.ConfigDir, "TabSecret"));
            File.WriteAllText(Path.Combine(run.ConfigDir, "TabSecret", "mods.json"), "{ \"Rune\": \"Rune Pack\" }");
            // Axe names its mod AxeMod, and RuneSword names OtherName but its prefab starts with
            // Rune. Loose and Spare are mod items with no name.
            run.Again(World + @"
item Axe OneHandedWeapon mod=AxeMod
item RuneSword OneHandedWeapon mod=OtherName
item Loose Misc mod
item Spare Tool mod
recipe Axe workbench Wood:1
recipe RuneSword workbench Wood:1
recipe Loose workbench Wood:1
recipe Spare workbench Wood:1
know Axe
know RuneSword
know Loose
know Spare
start
open workbench
click TabSecret_CategoryButton
show
click AxeMod
show
click TabSecret_CategoryButton
click Mods
show
");
            Assert.True(run.ExitCode == 0, run.Output);
            string[] s = run.Shows;
            Assert.Contains("TabSecret_Category_weapons (button", s[0]);
            Assert.Contains("TabSecret_Category_mod:AxeMod (button", s[0]);
            Assert.Contains("TabSecret_Category_mod:Rune Pack (button", s[0]);
            // mods.json wins over the name the item carries, so OtherName never shows.
            Assert.DoesNotContain("OtherName", s[0]);
            // Splitting on the key followed by a space yields 2 parts only when the mods tab
            // appears exactly once, even though two unnamed items fall into it.
            Assert.Equal(2, s[0].Split("TabSecret_Category_mods ").Length);
            // Axe is the only recipe line before selected, so the AxeMod tab lists it alone.
            Assert.Contains("recipe: Axe\nselected", s[1]);
            // Spare is a Tool, yet as an unnamed mod item it is listed under Mods with Loose.
            Assert.Contains("recipe: Loose\nrecipe: Spare\nselected", s[2]);
        }

        [Fact]
        public void RulesFileInTheConfigFolderReplacesTheBuiltInRules()
        {
            GameRun run = GameRun.Create("[Debug]\nVerboseLog = true\n");
            Directory.CreateDirectory(Path.Combine(run.ConfigDir, "TabSecret"));
            // Only two tabs are defined. Club is moved to tools by prefab and Bow by the Bows
            // skill, although both types are listed under weapons.
            File.WriteAllText(Path.Combine(run.ConfigDir, "TabSecret", "classification.json"), @"{
                ""vanillaTabs"": [ { ""key"": ""weapons"", ""order"": 1, ""itemTypes"": [""OneHandedWeapon"", ""Bow""] },
                                   { ""key"": ""tools"", ""order"": 2 } ],
                ""itemOverrides"": [ { ""tab"": ""tools"", ""prefabs"": [""Club""] } ],
                ""skillOverrides"": [ { ""tab"": ""tools"", ""skills"": [""Bows""] } ] }");
            run.Again(World + "start\nopen workbench\nclick TabSecret_CategoryButton\nclick Tools\nshow\n");
            Assert.True(run.ExitCode == 0, run.Output);
            // The log names the source as override instead of embedded.
            Assert.Contains("Classification rules loaded (override): 2 tabs", run.Output);
            Assert.Contains("recipe: Club\nrecipe: Bow\nselected", run.Shows[0]);
        }

        [Fact]
        public void RecipesLearnedAfterTheFirstRunAreNewUntilSelectedAndSurviveRelog()
        {
            // Cape and Nail are learned after start, so they are new; the World recipes are not.
            GameRun run = Play(@"
start
know Cape
know Nail
open workbench
show
click TabSecret_CategoryButton
click New
show
select Nail
close
relog
open workbench
show
");
            string[] s = run.Shows;
            Assert.Contains("recipe: Club\nrecipe: Bow\nrecipe: Arrow\nrecipe: Cape NEW\nrecipe: Nail NEW\n", s[0]);
            Assert.Contains("recipe: Cape NEW\nrecipe: Nail NEW\nselected", s[1]);
            Assert.Contains("Text (text) \"New\"", s[1]);
            // Selecting Nail cleared its mark, and both marks stayed as they were after the relog.
            Assert.Contains("recipe: Cape NEW\nrecipe: Nail\n", s[2]);
        }

        [Fact]
        public void PiecesLearnedWhilePlayingAreNewUntilHovered()
        {
            // Bench is known before start and Forge only after it.
            GameRun run = Play(@"
piece Bench
piece Forge
know Bench
start
know Forge
build
show
hover Forge
close
relog
build
show
");
            Assert.Contains("piece: Bench\npiece: Forge NEW\n", run.Shows[0]);
            // Hovering Forge in the build menu cleared its mark, which stays cleared after the
            // relog.
            Assert.Contains("piece: Bench\npiece: Forge\n", run.Shows[1]);
        }

        [Fact]
        public void CraftNCraftsOneBatchClampsToTheMaterialsAndFollowsAltPlace()
        {
            GameRun run = Play(@"
start
give Wood 40
open workbench
select Club
click TabSecret_QtyUp
click TabSecret_QtyUp
show
hold AltPlace
show
release AltPlace
show
craft
wait 5.3
show
wait 0.2
show
select Bow
select Club
show
type TabSecret_QuantityField 9
craft
show
wait 9.1
show
");
            string[] s = run.Shows;
            // Two clicks on QtyUp from 1 give 3, and the shown need is 3 × 5 = 15 wood.
            Assert.Contains("TabSecret_QuantityField (input, image) \"3\"", s[0]);
            Assert.Contains("requires: Wood 40/15", s[0]);
            // Holding AltPlace shows 5, and releasing it brings back 3.
            Assert.Contains("TabSecret_QuantityField (input, image) \"5\"", s[1]);
            Assert.Contains("TabSecret_QuantityField (input, image) \"3\"", s[2]);
            // 0.9 x 3 x 2 s = 5.4 s
            Assert.DoesNotContain("Club x1", s[3]);
            // After 5.5 s the batch is done: 40 − 15 = 25 wood left and three clubs.
            Assert.Contains("grid player 0,0: Wood x25\ngrid player 1,0: Club x1 100/100\ngrid player 2,0: Club x1 100/100\ngrid player 3,0: Club x1 100/100\n", s[4]);
            // Selecting another recipe and then Club again resets the quantity to 1.
            Assert.Contains("TabSecret_QuantityField (input, image) \"1\"", s[5]);
            // Asked for 9, the 25 wood make only 25 / 5 = 5 clubs, so the quantity is clamped to 5
            // with a message.
            Assert.Contains("message: Not enough materials: crafting 5 (Center)", s[6]);
            Assert.Contains("TabSecret_QuantityField (input, image) \"5\"", s[6]);
            // 0.9 x 5 x 2 s = 9 s: the 25 wood become 5 more clubs
            Assert.DoesNotContain("Wood x", s[7]);
            Assert.Contains("grid player 7,0: Club x1", s[7]);
        }

        [Fact]
        public void RepairAllRepairsEveryWornItemOnceAndVanillaRepairsOneWhenOff()
        {
            // Club is worn to 50 and Bow to 10 of 100.
            const string script = "start\ngive Club 1 worn=50\ngive Bow 1 worn=10\nopen workbench\nrepair\nshow\n";
            string all = Play(script).Shows[0];
            Assert.Contains("message: Repaired 2 items (Center)", all);
            Assert.Contains("skill: Crafting 1.4", all);
            Assert.Contains("Club x1 100/100", all);
            Assert.Contains("Bow x1 100/100", all);

            // With RepairAll off, vanilla repairs one item, the Club, and the Bow stays at 10.
            string one = Play(script, "[General]\nRepairAll = false\n").Shows[0];
            Assert.Contains("message: Club repaired (Center)", one);
            Assert.Contains("Bow x1 10/100", one);
        }

        [Fact]
        public void OpenedChestsTeachTheirMaterialsAndTheRecipesTheyUnlock()
        {
            // A chest holding Stone is opened and Iron is given from it; Stone is Cape's material
            // and Iron is Nail's.
            const string script = "start\nchest Stone 5\nchestgive Iron 2\nclose\nopen workbench\nshow\n";
            string on = Play(script).Shows[0];
            Assert.Contains("recipe: Cape NEW\nrecipe: Nail NEW\n", on);

            // With ChestLearning off, neither recipe is learned.
            string off = Play(script, "[General]\nChestLearning = false\n").Shows[0];
            Assert.DoesNotContain("recipe: Cape", off);
            Assert.DoesNotContain("recipe: Nail", off);
        }

        private const string Stacks = @"
item Resin Material stack=50
item Flint Material stack=50
item Axe OneHandedWeapon skill=Axes
start
give Wood 5
give Stone 10
give Feather 3
give Club
give Bow
give Arrow 20
give Cape
give Iron 1
give Resin 2
give Flint 4
give Axe
open workbench
";

        [Fact]
        public void SortButtonsOrderThePlayerGridBelowTheHotbarAndTheChest()
        {
            GameRun run = Play(Stacks + "click TabSecret_SortPlayer\nshow\nclose\nchest Resin 2 Flint 4 Axe 1\nclick TabSecret_SortContainer\nshow\n");
            string[] s = run.Shows;
            // ProtectHotbar is on by default, so row 0 keeps its given order, Wood then Stone.
            Assert.Contains("grid player 0,0: Wood x5\ngrid player 1,0: Stone x10\n", s[0]);
            // Below the hotbar, stacks are sorted by name, Axe, Flint, Resin, the reverse of the
            // order they were given in.
            Assert.Contains("grid player 0,1: Axe x1\ngrid player 1,1: Flint x4\ngrid player 2,1: Resin x2\n", s[0]);
            // The chest's stacks come out in the same name order.
            Assert.Contains("grid chest 0,0: Axe x1\ngrid chest 1,0: Flint x4\ngrid chest 2,0: Resin x2\n", s[1]);

            // With SortButton off, both the sort button and the weight icon are gone.
            string off = Play("start\nopen workbench\nshow\n", "[Inventory]\nSortButton = false\n").Shows[0];
            Assert.DoesNotContain("TabSecret_Sort", off);
            Assert.DoesNotContain("TabSecret_WeightSort", off);
        }

        [Fact]
        public void WeightIconClickPutsTheHeaviestStacksFirst()
        {
            // pointer puts the cursor on the weight icon and mouse clicks it; ProtectHotbar is
            // off, so the whole grid is sorted.
            string screen = Play(Stacks + "pointer TabSecret_WeightSort\nmouse\nshow\n", "[Inventory]\nProtectHotbar = false\n").Shows[0];
            // Stone's stack weighs 10 × 2 = 20 and leads, while Iron's weighs 1 × 5 = 5 and comes
            // after Wood.
            Assert.Contains("grid player 0,0: Stone x10\ngrid player 1,0: Arrow x20\ngrid player 2,0: Wood x5\ngrid player 3,0: Iron x1\ngrid player 4,0: Flint x4\n", screen);
        }

        [Fact]
        public void LeftAltClickDeletesAStackWithTheTrashCursorAndTheDeleteHint()
        {
            // Wood is clicked while LeftAlt is held, and Stone after it is released.
            const string script = "start\ngive Stone 3\ngive Wood 5\nopen workbench\nhold LeftAlt\nshow\nitemclick Wood\nrelease LeftAlt\nitemclick Stone\nshow\n";
            string[] s = Play(script).Shows;
            Assert.Contains("TabSecret_TrashCursor (image)", s[0]);
            Assert.Contains("Key (text) \"Left Alt\"", s[0]);
            Assert.Contains("Text (text) \"Delete\"", s[0]);
            // The alt-click deleted the Wood stack.
            Assert.DoesNotContain("Wood x5", s[1]);
            // A plain click picks Stone up to drag, while the grid line still reports it at 0,0.
            Assert.Contains("dragging: Stone x3", s[1]);
            Assert.Contains("grid player 0,0: Stone x3", s[1]);
            Assert.DoesNotContain("TabSecret_TrashCursor", s[1]);

            // With AltTrash off, the alt-click removes nothing and no hint is shown.
            string off = Play(script, "[Inventory]\nAltTrash = false\n").Shows[1];
            Assert.Contains("Wood x5", off);
            Assert.DoesNotContain("\"Left Alt\"", off);
        }

        [Fact]
        public void F8WritesTheDumpOnlyWhenEnabled()
        {
            // Cape is known before start and Nail after, so only Nail is marked new in the dump.
            GameRun run = Play("know Cape\nstart\nknow Nail\nkey F8\n", "[Debug]\nDumpEnabled = true\n");
            string dump = File.ReadAllText(Path.Combine(run.ConfigDir, "TabSecret", "dump.txt"));
            // Dump columns are tab-separated: recipe, station, station kind and tab come first,
            // and the last column gives new or -.
            Assert.Contains("Club\tworkbench\tVanilla\tweapons\tnone\t-\n", dump);
            Assert.Contains("Arrow\tworkbench\tVanilla\tammo\tnone\t-\n", dump);
            Assert.Contains("Nail\tworkbench\tVanilla\tmaterials\tnone\tnew\n", dump);

            GameRun off = Play("start\nkey F8\n");
            // DumpEnabled is off by default, so F8 writes no file.
            Assert.False(File.Exists(Path.Combine(off.ConfigDir, "TabSecret", "dump.txt")));
        }

        [Fact]
        public void TextsFollowTheGameLanguageWithEnglishAsFallback()
        {
            string[] s = Play("start\nopen workbench\nclose\nlang German\nopen workbench\nshow\nclose\nlang Swedish\nopen workbench\nshow\n").Shows;
            Assert.Contains("Placeholder (text) \"Suchen...\"", s[0]);
            Assert.Contains("Text (text) \"Alle\"", s[0]);
            // For Swedish, the English texts are shown.
            Assert.Contains("Placeholder (text) \"Search...\"", s[1]);
            Assert.Contains("Text (text) \"All\"", s[1]);
        }
    }
}
