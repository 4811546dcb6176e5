/*
 * Tests SeenRecipeStore, which holds one player's new recipes and pieces in static state and
 * writes them into that player's m_customData, and Loc, which resolves a token through the current
 * language, then English, then the token itself.
 */
using Brimevel.TabSecret.Lang;
using Brimevel.TabSecret.Persistence;
using UnityEngine;
using Xunit;

namespace Brimevel.TabSecret.Tests
{
    [Collection("Static state")]
    public class SeenRecipeStoreTests
    {
        [Fact]
        public void FirstRunMarksNothingAndWritesEmptyLists()
        {
            // A player without the init key is a first run: Load writes "1" and an empty list and
            // marks nothing. A later mark appears in the data only after Save.
            Player player = new GameObject("p").AddComponent<Player>();
            SeenRecipeStore.Load(player);
            Assert.Equal(0, SeenRecipeStore.Count);
            Assert.Equal("1", player.m_customData["TabSecret.Init"]);
            Assert.Equal("", player.m_customData["TabSecret.New.v1"]);
            SeenRecipeStore.MarkNew("Club");
            SeenRecipeStore.Save(player);
            Assert.Equal("Club", player.m_customData["TabSecret.New.v1"]);
        }

        [Fact]
        public void LoadDropsPrefabsThatAreGoneAndKeepsPieces()
        {
            // The ObjectDB holds only Club, so Load drops "Gone" and the empty entry between the
            // semicolons, leaving a count of 1. The piece token is kept without a lookup.
            Make.Db(Make.Recipe(Make.Item("Club", ItemDrop.ItemData.ItemType.OneHandedWeapon)));
            Player player = new GameObject("p").AddComponent<Player>();
            player.m_customData["TabSecret.Init"] = "1";
            player.m_customData["TabSecret.New.v1"] = "Club;;Gone";
            player.m_customData["TabSecret.NewPieces.v1"] = "$piece_bench";
            SeenRecipeStore.Load(player);
            Assert.True(SeenRecipeStore.IsNew("Club"));
            Assert.False(SeenRecipeStore.IsNew("Gone"));
            Assert.Equal(1, SeenRecipeStore.Count);
            Assert.True(SeenRecipeStore.IsNewPiece("$piece_bench"));
        }

        [Fact]
        public void SaveWritesOnlyForThePlayerItWasLoadedFor()
        {
            Player owner = new GameObject("a").AddComponent<Player>();
            Player other = new GameObject("b").AddComponent<Player>();
            // Load binds the store to the owner, so Save for another player writes nothing and
            // IsReadyFor answers false for it.
            SeenRecipeStore.Load(owner);
            SeenRecipeStore.MarkNew("Club");
            SeenRecipeStore.Save(other);
            Assert.False(SeenRecipeStore.IsReadyFor(other));
            Assert.Empty(other.m_customData);
        }
    }

    [Collection("Static state")]
    public class LocTests
    {
        [Fact]
        public void CurrentLanguageThenEnglishThenTheRawToken()
        {
            // Init alone supplies built-in translations. LoadLanguage then overrides one German
            // token, the tools token with no German text falls back to English, an unknown token
            // returns unchanged, and F fills its argument into the English text.
            Loc.Init();
            try
            {
                Localization.instance.SetLanguage("German");
                Assert.Equal("Alle", Loc.T("$brimevel_tabsecret_tab_all"));
                Loc.LoadLanguage("German", "{ \"brimevel_tabsecret_tab_all\": \"Alles\" }");
                Assert.Equal("Alles", Loc.T("$brimevel_tabsecret_tab_all"));
                Assert.Equal("Tools", Loc.T("$brimevel_tabsecret_tab_tools"));
                Assert.Equal("$no_such_token", Loc.T("$no_such_token"));
                Assert.Equal("Repaired 3 items", Loc.F(Tokens.MsgRepairedN, 3));
            }
            finally
            {
                // Restoring English and re-running Init keeps later tests in the collection from
                // seeing German or the loaded override.
                Localization.instance.SetLanguage("English");
                Loc.Init();
            }
        }
    }
}
