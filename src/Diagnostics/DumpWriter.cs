/*
 * Builds a tab-separated table with a header line and one row per recipe in ObjectDB. It writes
 * the table to dump.txt under the config path, replacing any earlier dump. Each row holds the item
 * prefab's name, the station object's name or -, and the station kind from StationResolver
 * (Vanilla when it resolves nothing). It also holds the tab RuleEngine picks for that kind, the
 * item's mod, and whether SeenRecipeStore counts the item as new. Any error is logged and then
 * rethrown.
 */
using BepInEx;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Persistence;
using Brimevel.TabSecret.Stations;
using System;
using System.IO;
using System.Text;

namespace Brimevel.TabSecret.Diagnostics
{
    /// <summary>
    /// Writes what the plug-in decided for every recipe in ObjectDB, one recipe a line, to
    /// TabSecret/dump.txt in the config folder.
    /// </summary>
    internal static class DumpWriter
    {
        public static void Run()
        {
            try
            {
                ObjectDB db = ObjectDB.instance;
                if (db == null || db.m_recipes == null)
                {
                    // Before ObjectDB is loaded this returns without touching an earlier dump.txt.
                    ModLog.Warn("Dump: ObjectDB is not loaded, nothing written");
                    return;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append("# item\tstation\tkind\ttab\tmod\tnew\n");
                foreach (Recipe recipe in db.m_recipes)
                {
                    // Recipes without an item are left out, so the row count can be lower than the
                    // number of recipes.
                    if (recipe == null || recipe.m_item == null)
                    {
                        continue;
                    }
                    CraftingStation station = recipe.m_craftingStation;
                    StationInfo info = StationResolver.Resolve(station);
                    StationKind kind = info != null ? info.Kind : StationKind.Vanilla;
                    // null: not a mod item, "": a mod item whose mod is not known.
                    string mod = ModSourceResolver.GetModName(recipe.m_item);
                    string prefab = recipe.m_item.gameObject.name;
                    sb.Append(prefab).Append('\t')
                        .Append(station != null ? station.gameObject.name : "-").Append('\t')
                        .Append(kind).Append('\t')
                        .Append(RuleEngine.Classify(recipe, kind)).Append('\t')
                        .Append(mod == null ? "none" : mod.Length == 0 ? "unknown" : mod).Append('\t')
                        .Append(SeenRecipeStore.IsNew(prefab) ? "new" : "-").Append('\n');
                }
                string dir = Path.Combine(Paths.ConfigPath, "TabSecret");
                Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, "dump.txt");
                File.WriteAllText(path, sb.ToString());
                ModLog.Info("Dump written: " + path);
            }
            catch (Exception e)
            {
                ModLog.Error("Dump failed: " + e);
                // Rethrows after logging, so the caller still sees the failure.
                throw;
            }
        }
    }
}
