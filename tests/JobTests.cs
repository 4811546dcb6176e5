using System.IO;
using Xunit;

namespace Brimevel.TabSecret.Tests
{
    /// <summary>One test per job: a script played through the runner with the plug-in loaded by the chainloader.</summary>
    public class JobTests
    {
        private const string World = @"
item Wood Material stack=50
item Stone Material stack=50 weight=2
item Feather Material stack=50 weight=0.1
item Club OneHandedWeapon skill=Clubs durability=100
item Bow Bow skill=Bows durability=100
item Arrow Ammo stack=100
item Cape Shoulder
station workbench name=Workbench
recipe Club workbench Wood:5
recipe Bow workbench Wood:10
recipe Arrow workbench Wood:1 amount=20
recipe Cape workbench Stone:2
know Club
know Bow
know Arrow
";

        private static GameRun Play(string script, string settings = null)
        {
            GameRun run = GameRun.Play(World + script, settings);
            Assert.True(run.ExitCode == 0, run.Output);
            return run;
        }

        [Fact]
        public void StartLoadsThePluginWritesItsSettingsAndBuildsTheCraftingControls()
        {
            GameRun run = Play("start\nopen workbench\nshow\n", "[Debug]\nVerboseLog = true\n");
            Assert.Contains("Loading [TabSecret 1.0.0]", run.Output);
            Assert.Contains("Translations loaded: 13 of 13 files", run.Output);
            Assert.Contains("Classification rules loaded (embedded): 9 tabs, 5 modded-station tabs", run.Output);
            Assert.Contains("PlayerController.TakeInput patched", run.Output);
            Assert.Contains("Patches applied", run.Output);
            string cfg = File.ReadAllText(run.SettingsFile);
            foreach (string key in new[] { "RepairAll = true", "ChestLearning = true", "DebounceSeconds = 0.12", "VerboseLog = true",
                "SortButton = true", "ProtectHotbar = true", "AltTrash = true", "DumpEnabled = false", "DumpKey = F8" })
                Assert.Contains(key, cfg);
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
            Assert.Contains("Text (text) \"Capes\"", s[0]);
            Assert.DoesNotContain("TabSecret_Category_tools", s[0]);
            Assert.DoesNotContain("recipe: ", s[0].Replace("recipe_name", ""));
            Assert.Contains("recipe: Club\nrecipe: Bow\n", s[1]);
            Assert.DoesNotContain("recipe: Arrow", s[1]);
            Assert.Contains("Text (text) \"Weapons\"", s[1]);
            foreach (string tab in new[] { "health", "stamina", "eitr" })
                Assert.Contains("TabSecret_Category_" + tab + " (button", s[2]);
            Assert.DoesNotContain("TabSecret_Category_consumables", s[2]);
            Assert.Contains("TabSecret_Category_armor (button", s[3]);
            Assert.DoesNotContain("TabSecret_Category_capes", s[3]);
        }

        [Fact]
        public void SearchFiltersAfterTheDebounceAndHoldsTheCharacterWhileTyping()
        {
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
            Assert.Contains("move: no\n", run.Output);
            Assert.Contains("recipe: Club\nrecipe: Bow\nrecipe: Arrow\n", s[0]);
            // vanilla Update is skipped while the field has focus: the counts stay as they were
            Assert.Contains("requires: Wood 40/", s[0]);
            Assert.Contains("recipe: Bow\n", s[1]);
            Assert.DoesNotContain("recipe: Club", s[1]);
            Assert.Contains("move: yes\n", run.Output);
            Assert.DoesNotContain("focus: TabSecret_SearchField", s[2]);
            Assert.Contains("requires: Wood 45/10", s[2]);
        }
    }
}
