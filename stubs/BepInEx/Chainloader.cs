// Stand-in for BepInEx's chainloader: loads the plug-in assemblies of a folder and starts each plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    /// <summary>Loads plug-ins from Paths.PluginPath onto one manager GameObject.</summary>
    public static class Chainloader
    {
        private static readonly ManualLogSource _log = new ManualLogSource("BepInEx");

        /// <summary>Every started plug-in by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

        /// <summary>The GameObject that holds the plug-ins.</summary>
        public static GameObject ManagerObject { get; private set; }

        public static void Start()
        {
            ManagerObject = new GameObject("BepInEx_Manager");
            UnityEngine.Object.DontDestroyOnLoad(ManagerObject);
            if (!Directory.Exists(Paths.PluginPath))
            {
                _log.LogWarning("No plugins folder: " + Paths.PluginPath);
                return;
            }
            // Unlike BepInEx, which orders plug-ins by declared dependencies and skips repeated
            // GUIDs, this stub starts each plug-in type in file order; a repeated GUID just
            // overwrites its PluginInfos entry.
            foreach (string file in Directory.GetFiles(Paths.PluginPath, "*.dll", SearchOption.AllDirectories))
            {
                Assembly asm = Assembly.LoadFrom(file);
                foreach (Type type in asm.GetTypes())
                {
                    BepInPlugin meta = type.GetCustomAttribute<BepInPlugin>();
                    if (meta == null || type.IsAbstract || !typeof(BaseUnityPlugin).IsAssignableFrom(type))
                        continue;
                    _log.LogInfo("Loading [" + meta.Name + " " + meta.Version + "]");
                    try
                    {
                        var plugin = (BaseUnityPlugin)ManagerObject.AddComponent(type);
                        PluginInfos[meta.GUID] = plugin.Info;
                    }
                    catch (Exception e)
                    {
                        _log.LogError("Error loading [" + meta.Name + "]: " + e);
                    }
                }
            }
            _log.LogMessage("Chainloader startup complete");
        }
    }
}
