/*
 * Copies prefab-to-mod-name pairs from Jotunn into a map the caller supplies, and switches on
 * Jotunn's mod query, keeping every Jotunn type reference inside these two methods. Fill reads the
 * registry's custom items, then its custom prefabs, then the mod query's prefabs, and writes each
 * one into the map by prefab name.
 */
namespace Brimevel.TabSecret.Classification;

using System;
using System.Runtime.CompilerServices;
using Jotunn.Entities;
using Jotunn.Utils;
using UnityEngine;
using Core;

/// <summary>
/// Единственное место, где живут ссылки на типы Jotunn — чтобы JIT
/// не грузил их при старте мода, если Jotunn не установлен (TabSecret и без Jotunn должен работать).
/// [MethodImpl(NoInlining)] гарантирует отдельный момент резолва каждого метода.
/// </summary>
internal static class JotunnApi
{
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Enable()
        {
            ModQuery.Enable();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Fill(System.Collections.Generic.Dictionary<string, string> map)
        {
            // The registry and the mod query sit in separate try blocks, so an exception in one is
            // logged and the other still adds its entries.
            try
            {
                foreach (CustomItem ci in ModRegistry.GetItems())
                {
                    if (ci != null && ci.ItemPrefab != null && ci.SourceMod != null)
                    {
                        map[ci.ItemPrefab.name] = ci.SourceMod.Name;
                    }
                }

                foreach (CustomPrefab cp in ModRegistry.GetPrefabs())
                {
                    if (cp != null && cp.Prefab != null && cp.SourceMod != null)
                    {
                        map[cp.Prefab.name] = cp.SourceMod.Name;
                    }
                }
            }
            catch (Exception e)
            {
                ModLog.Warn("Jotunn ModRegistry: " + e.Message);
            }

            try
            {
                // These entries are written last, so when a prefab name appears in both sources
                // the mod query's mod name overwrites the registry's.
                foreach (IModPrefab mp in ModQuery.GetPrefabs())
                {
                    if (mp != null && mp.Prefab != null && mp.SourceMod != null)
                    {
                        map[mp.Prefab.name] = mp.SourceMod.Name;
                    }
                }
            }
            catch (Exception e)
            {
                ModLog.Warn("Jotunn ModQuery: " + e.Message);
            }
        }
}
