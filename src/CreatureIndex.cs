/*
 * Maps bestiary entries to game species using two static tables built on first need: one from the
 * scan id on each prefab's ScanNodeProperties, one from the species' normalized name. Sources are
 * every level's inside, outside and daytime spawn lists, then every loaded EnemyType, and the
 * first species seen for a key keeps it. Lookup by node tries the scan id, then the exact name,
 * then the name without a trailing "s", then a unique prefix of its first word. HealthOf reads the
 * hit points off the prefab's EnemyAI.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ClickableTerminal
{
    // The species behind a bestiary entry, found by the scan id its prefab carries or, failing that, by
    // the name the entry gives it.
    internal static class CreatureIndex
    {
        /// <summary>
        /// Both stay null until StartOfRound has levels, and lookups return null until then.
        /// </summary>
        private static Dictionary<int, EnemyType> byScanId;
        private static Dictionary<string, EnemyType> byName;

        internal static EnemyType Find(int creatureFileId)
        {
            Build();
            EnemyType found;
            // Build returns at once when the scan table already has entries.
            return byScanId != null && byScanId.TryGetValue(creatureFileId, out found) ? found : null;
        }

        internal static EnemyType Find(TerminalNode file)
        {
            EnemyType found = Find(file.creatureFileID);
            // A null byName means no table was ever built, so the null scan result is returned as
            // is.
            if (found != null || byName == null || string.IsNullOrWhiteSpace(file.creatureName)) return found;

            string word = Commands.Normalize(file.creatureName);
            // The second try drops a final "s", so a plural entry name can reach a singular
            // species name.
            if (byName.TryGetValue(word, out found) || (word.EndsWith("s") && byName.TryGetValue(word.Substring(0, word.Length - 1), out found)))
                return found;

            // A name that stops short, "Earth" against "Earth leviathan": one species answering to all of it, or none.
            string first = word.Split(' ')[0];
            EnemyType match = null;
            foreach (KeyValuePair<string, EnemyType> entry in byName)
            {
                // First words of four letters or fewer are never used as prefixes. Two different
                // species sharing the prefix give null rather than a guess.
                if (first.Length > 4 && entry.Key.StartsWith(first))
                {
                    if (match != null && match != entry.Value) return null;
                    match = entry.Value;
                }
            }
            return match;
        }

        // The species's prefab keeps its health for the hits it takes.
        internal static int? HealthOf(EnemyType enemy)
        {
            // Species that cannot die report no health.
            if (enemy == null || !enemy.canDie) return null;
            try
            {
                EnemyAI ai = enemy.enemyPrefab != null ? enemy.enemyPrefab.GetComponent<EnemyAI>() : null;
                // GetComponent failures are swallowed, so a broken prefab yields null rather than
                // an exception.
                return ai != null ? ai.enemyHP : (int?)null;
            }
            catch (Exception) { return null; }
        }

        private static void Build()
        {
            // Only a populated scan table stops a rebuild; if it came out empty, both tables are
            // remade from scratch on the next call.
            if (byScanId != null && byScanId.Count > 0) return;
            SelectableLevel[] levels = StartOfRound.Instance != null ? StartOfRound.Instance.levels : null;
            if (levels == null) return;

            byScanId = new Dictionary<int, EnemyType>();
            byName = new Dictionary<string, EnemyType>();
            foreach (SelectableLevel level in levels)
            {
                if (level == null) continue;
                Collect(level.Enemies);
                Collect(level.OutsideEnemies);
                Collect(level.DaytimeEnemies);
            }
            // Loaded assets add species that appear in no level list; because Add keeps the first
            // entry for a key, level entries take precedence.
            foreach (EnemyType enemy in Resources.FindObjectsOfTypeAll<EnemyType>()) Add(enemy);
        }

        private static void Collect(List<SpawnableEnemyWithRarity> spawnable)
        {
            if (spawnable == null) return;
            foreach (SpawnableEnemyWithRarity entry in spawnable) Add(entry?.enemyType);
        }

        private static void Add(EnemyType enemy)
        {
            // Species without a prefab are skipped, so neither table can hold a species whose scan
            // id or health cannot be read.
            if (enemy == null || enemy.enemyPrefab == null) return;

            string word = Commands.Normalize(enemy.enemyName ?? "");
            if (word.Length > 0 && !byName.ContainsKey(word)) byName[word] = enemy;

            try
            {
                ScanNodeProperties scan = enemy.enemyPrefab.GetComponentInChildren<ScanNodeProperties>(true);
                if (scan != null && scan.creatureScanID >= 0 && !byScanId.ContainsKey(scan.creatureScanID))
                    byScanId[scan.creatureScanID] = enemy;
            }
            catch (Exception) { }
        }
    }
}
