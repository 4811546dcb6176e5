using Brimevel.TabSecret.Core;
using System;
using System.Collections.Generic;

namespace Brimevel.TabSecret.Persistence
{
    /// <summary>
    /// Which recipes and pieces have not been opened yet, keyed by prefab name and
    /// stored as strings in the player's m_customData. First run marks nothing,
    /// so a whole mod list does not glow.
    /// </summary>
    internal static class SeenRecipeStore
    {
        /// <summary>
        /// Recipe names that are still unseen; membership means "new", not "seen".
        /// </summary>
        private static readonly HashSet<string> _newSet = new HashSet<string>();
        private static readonly HashSet<string> _newPieces = new HashSet<string>();
        /// <summary>
        /// The player object the sets were loaded for; Save compares against it by reference.
        /// </summary>
        private static Player _owner;

        /// <summary>
        /// True once <see cref="Load"/> has run for this exact player object.
        /// Reference equality, so <see cref="Save"/> never writes one character's
        /// set over another's.
        /// </summary>
        public static bool IsReadyFor(Player player)
        {
            return player != null && player == _owner;
        }

        public static bool IsNew(string prefabName)
        {
            return prefabName != null && _newSet.Contains(prefabName);
        }

        public static void MarkNew(string prefabName)
        {
            if (!string.IsNullOrEmpty(prefabName))
            {
                _newSet.Add(prefabName);
            }
        }

        public static void MarkSeen(string prefabName)
        {
            if (prefabName != null)
            {
                _newSet.Remove(prefabName);
            }
        }

        public static int PieceCount => _newPieces.Count;

        public static bool IsNewPiece(string pieceName)
        {
            return pieceName != null && _newPieces.Contains(pieceName);
        }

        public static void MarkNewPiece(string pieceName)
        {
            if (!string.IsNullOrEmpty(pieceName))
            {
                _newPieces.Add(pieceName);
            }
        }

        public static void MarkPieceSeen(string pieceName)
        {
            if (pieceName != null)
            {
                _newPieces.Remove(pieceName);
            }
        }

        public static int Count => _newSet.Count;
        public static IEnumerable<string> All => _newSet;

        public static void Load(Player player)
        {
            // Both sets are emptied even for a null player, so a stale character's marks never
            // survive a reload.
            _newSet.Clear();
            _newPieces.Clear();
            // The load belongs to this player object, not to the character.
            _owner = player;
            if (player == null)
            {
                return;
            }
            // A missing Init key means first run: empty lists are written and nothing is marked
            // new.
            if (!player.m_customData.TryGetValue("TabSecret.Init", out _))
            {
                player.m_customData["TabSecret.Init"] = "1";
                player.m_customData["TabSecret.New.v1"] = string.Empty;
                player.m_customData["TabSecret.NewPieces.v1"] = string.Empty;
                ModLog.Info("SeenRecipeStore: first run on this character, nothing is marked new");
                return;
            }
            // Entries are ';'-separated, so a prefab name containing ';' would be split into two
            // entries on load.
            if (player.m_customData.TryGetValue("TabSecret.NewPieces.v1", out string pvalue) && !string.IsNullOrEmpty(pvalue))
            {
                foreach (string piece in pvalue.Split(';'))
                {
                    // Empty pieces from leading, trailing or doubled separators are skipped.
                    if (piece.Length > 0)
                    {
                        _newPieces.Add(piece);
                    }
                }
            }
            if (!player.m_customData.TryGetValue("TabSecret.New.v1", out string value) || string.IsNullOrEmpty(value))
            {
                return;
            }
            foreach (string name in value.Split(';'))
            {
                if (name.Length == 0)
                {
                    continue;
                }
                // Recipes that no longer exist (a mod removed its item) are dropped
                // rather than saved forever.
                if (ObjectDB.instance != null && ObjectDB.instance.GetItemPrefab(name) == null)
                {
                    continue;
                }
                _newSet.Add(name);
            }
            ModLog.Info("SeenRecipeStore: " + _newSet.Count + " recipes marked new");
        }

        public static void Save(Player player)
        {
            // Does nothing for a null player or one that Load did not run for, so sets loaded for
            // another player object are never written to it.
            if (!IsReadyFor(player))
            {
                return;
            }
            player.m_customData["TabSecret.Init"] = "1";
            // Order follows HashSet enumeration, so the saved string may differ between saves with
            // the same contents.
            player.m_customData["TabSecret.New.v1"] = string.Join(";", new List<string>(_newSet).ToArray());
            player.m_customData["TabSecret.NewPieces.v1"] = string.Join(";", new List<string>(_newPieces).ToArray());
        }
    }
}
