/*
 * BepInEx starts this plug-in. Awake binds the settings, then sets up the log, translations, rules
 * and reflection lookups, and patches this whole assembly with Harmony. It also adds the dump
 * hotkey component to the plug-in's own GameObject. Update then runs every frame to keep the trash
 * cursor and the delete-key hint current.
 */
using BepInEx;
using Brimevel.TabSecret.Classification;
using Brimevel.TabSecret.Configuration;
using Brimevel.TabSecret.Core;
using Brimevel.TabSecret.Diagnostics;
using Brimevel.TabSecret.Lang;
using Brimevel.TabSecret.Patches;
using Brimevel.TabSecret.UI;
using HarmonyLib;

namespace Brimevel.TabSecret
{
    /// <summary>
    /// The plug-in BepInEx starts: binds the settings, loads translations and rules, applies the
    /// patches and ticks the per-frame UI.
    /// </summary>
    [BepInPlugin("com.brimevel.tabsecret", "TabSecret", "1.0.0")]
    public sealed class TabSecretPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            TabSecretSettings.Bind(Config);
            ModLog.Init(Logger);
            Loc.Init();
            RuleSet.Load();
            Reflect.Resolve();
            JotunnBridge.Enable();
            // The Harmony id is the GUID from the BepInPlugin attribute.
            Harmony harmony = new Harmony(Info.Metadata.GUID);
            harmony.PatchAll(typeof(TabSecretPlugin).Assembly);
            PlayerControllerPatches.Apply(harmony);
            gameObject.AddComponent<DumpHotkey>();
            ModLog.Info("Patches applied");
        }

        private void Update()
        {
            TrashCursor.Tick(InventoryGui.instance);
            DeleteKeyHint.Ensure();
        }
    }
}
