namespace Brimevel.TabSecret.Classification;

using System;
using System.Collections.Generic;
using Core;

/// <summary>
/// Мост к Jotunn: получает, какой мод зарегистрировал какой prefab.
/// Jotunn-специфичные типы вынесены в JotunnApi с [MethodImpl(NoInlining)] —
/// JIT резолвит их только при первом попадании в метод, поэтому без Jotunn мод тоже работает.
/// </summary>
internal static class JotunnBridge
{
        private static Dictionary<string, string> _map;

        public static bool Available
        {
            get
            {
                // Scans the loaded assemblies on every access; nothing is cached.
                foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (asm.GetName().Name == "Jotunn") return true;
                }
                return false;
            }
        }

        public static void Enable()
        {
            if (!Available) return;
            try
            {
                // Goes through JotunnApi so Jotunn types are only touched after the assembly has
                // been found.
                JotunnApi.Enable();
                ModLog.Info("Jotunn ModQuery enabled");
            }
            catch (Exception e)
            {
                ModLog.Warn("Jotunn ModQuery.Enable failed: " + e.Message);
            }
        }

        public static string GetModName(string prefabName)
        {
            // Built lazily on first use. Build always assigns _map before it can fail, so the
            // lookup below never sees a null map.
            if (_map == null) Build();
            return prefabName != null && _map.TryGetValue(prefabName, out string mod) ? mod : null;
        }

        /// <summary>Сбросить кеш — следующий запрос пересоберёт карту.</summary>
        public static void Reset() { _map = null; }

        private static void Build()
        {
            _map = new Dictionary<string, string>(StringComparer.Ordinal);
            // Without Jotunn the empty map stays cached until Reset is called.
            if (!Available) return; // кешируем пустой словарь
            try
            {
                JotunnApi.Fill(_map);
                ModLog.Info("Jotunn bridge: " + _map.Count + " prefabs with a known source mod");
            }
            catch (Exception e)
            {
                ModLog.Warn("Jotunn bridge failed: " + e.Message);
            }
        }
}
