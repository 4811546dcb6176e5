namespace Brimevel.TabSecret.Classification;

using System.Collections.Generic;
using Stations;

/// <summary>
/// Кеш классификации рецептов: отдельный словарь на каждый вид станции.
/// Ключ — инстанс Recipe, значение — ключ вкладки. Clear сбрасывает все словари.
/// </summary>
internal static class ClassificationCache
{
        /// <summary>
        /// One dictionary per StationKind, indexed by (int)kind, so the enum values must stay
        /// within 0..2.
        /// </summary>
        private static readonly Dictionary<Recipe, string>[] _maps =
        {
            new Dictionary<Recipe, string>(),
            new Dictionary<Recipe, string>(),
            new Dictionary<Recipe, string>()
        };

        public static bool TryGet(Recipe recipe, StationKind kind, out string key)
        {
            // A null recipe throws here because Dictionary does not accept null keys; Set quietly
            // ignores null instead.
            return _maps[(int)kind].TryGetValue(recipe, out key);
        }

        public static void Set(Recipe recipe, StationKind kind, string key)
        {
            if (recipe != null) _maps[(int)kind][recipe] = key;
        }

        public static void Clear()
        {
            for (int i = 0; i < _maps.Length; i++) _maps[i].Clear();
        }
}
