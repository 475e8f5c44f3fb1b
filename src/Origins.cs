using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using HarmonyLib;

namespace ClickableTerminal;

// Which package made each moon and monster: the plugins folder its file is in, the package of the
// mod that registered it, or, last of all, the name its own author gave it.
//
// Nothing here names the mods it looks at, so it runs where none of them are installed.
internal static class Origins
{
    internal const string Vanilla = "VANILLA";
    internal const string Unknown = "OTHER";

    // Spellings, by the team's name with everything but letters and digits taken out.
    private static Dictionary<string, string> spellings;

    // The team of a file under the plugins folder: the part of its top folder before the first dash.
    internal static string TeamOfPath(string file)
    {
        if (string.IsNullOrEmpty(file)) return null;
        try
        {
            // The separator is added after trimming so the root ends in exactly one. Without it, a
            // sibling folder whose name merely begins the same way would pass the prefix test.
            string root = Path.GetFullPath(Paths.PluginPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(file);
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase)) return null;

            string relative = full.Substring(root.Length);
            string folder = relative.Split(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)[0];
            int dash = folder.IndexOf('-');
            // A folder such as "Some_Team-Mod-1.0.0" gives "Some_Team" before spelling. One with
            // no dash, or starting with one, gives no team.
            return dash > 0 ? Spelled(folder.Substring(0, dash)) : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    // One spelling for each team, however it is written. The folders in the plugins folder are read
    // first, once, so a team is spelled the way its folder is.
    internal static string Spelled(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;

        // The map is filled on the first call only, so folders added later are not seen. A failed
        // read leaves it empty but still built, and it is not tried again.
        if (spellings == null)
        {
            spellings = new Dictionary<string, string>();
            try
            {
                foreach (string folder in Directory.GetDirectories(Paths.PluginPath))
                {
                    string file = Path.GetFileName(folder);
                    int dash = file.IndexOf('-');
                    if (dash <= 0) continue;
                    string team = file.Substring(0, dash).Replace('_', ' ').Trim().ToUpperInvariant();
                    // When two folders' teams squash alike, the spelling of the one read last is
                    // kept.
                    spellings[Squash(team)] = team;
                }
            }
            catch (Exception) { }
        }

        string wanted = name.Replace('_', ' ').Trim().ToUpperInvariant();
        string squashed = Squash(wanted);
        // A name that is not found is stored the way it was first asked for, so later forms that
        // squash alike all get that first spelling. For example, "Some_Team" and "someteam" both
        // squash to "SOMETEAM".
        if (!spellings.TryGetValue(squashed, out string spelling)) spellings[squashed] = spelling = wanted;
        return spelling;
    }

    private static string Squash(string name)
    {
        System.Text.StringBuilder all = new System.Text.StringBuilder();
        foreach (char ch in name) if (char.IsLetterOrDigit(ch)) all.Append(ch);
        return all.ToString();
    }

    // Which package each mod LLL knows came in, by the file of the first of its bundles that lies
    // under the plugins folder.
    internal static Dictionary<object, string> ModTeams()
    {
        Dictionary<object, string> teams = new Dictionary<object, string>();
        try
        {
            Type bundles = Reflect.Find("LethalLevelLoader.LethalBundleManager");
            IDictionary sets = bundles == null ? null : AccessTools.Field(bundles, "obtainedExtendedModsDict")?.GetValue(null) as IDictionary;
            if (sets == null) return teams;

            foreach (DictionaryEntry entry in sets)
            {
                IEnumerable bundleInfos = Traverse.Create(entry.Key).Field("assetBundleInfos").GetValue() as IEnumerable;
                IEnumerable members = entry.Value as IEnumerable;
                if (bundleInfos == null || members == null) continue;

                string team = null;
                // The first bundle whose file lies under the plugins folder decides; bundles
                // elsewhere are passed over.
                foreach (object bundle in bundleInfos)
                {
                    // The file the bundle was loaded from.
                    team = bundle == null ? null : TeamOfPath(Traverse.Create(bundle).Property("AssetBundleFilePath").GetValue() as string);
                    if (team != null) break;
                }
                if (team == null) continue;

                foreach (object mod in members)
                    if (mod != null && !teams.ContainsKey(mod)) teams[mod] = team;
            }
        }
        catch (Exception error)
        {
            Plugin.WarnOnce("Could not read which package each mod came from: " + error.Message);
        }
        return teams;
    }

    // The team of a moon LLL has read: the team of the package of the mod that registered it,
    // falling back to the author the mod names, then to the mod's own name.
    internal static string OfExtended(object extended, Dictionary<object, string> teams)
    {
        object mod = Traverse.Create(extended).Property("ExtendedMod").GetValue();
        if (mod != null && teams.TryGetValue(mod, out string team)) return team;
        return Clean(Traverse.Create(extended).Property("AuthorName").GetValue() as string)
            ?? Clean(Traverse.Create(extended).Property("ModName").GetValue() as string);
    }

    // Who made each enemy, as LLL and DawnLib have it. LLL is asked first; DawnLib fills in the
    // enemies LLL gave no name for, by the namespace that registered them.
    internal static Dictionary<EnemyType, string> EnemyCredits()
    {
        Dictionary<EnemyType, string> credits = new Dictionary<EnemyType, string>();
        try
        {
            Type entries = Reflect.Find("LethalLevelLoader.PatchedContent");
            IEnumerable all = entries == null ? null : AccessTools.Property(entries, "ExtendedEnemyTypes")?.GetValue(null) as IEnumerable;
            if (all != null)
            {
                Dictionary<object, string> teams = ModTeams();
                foreach (object extended in all)
                {
                    if (extended == null) continue;
                    EnemyType enemy = Traverse.Create(extended).Property("EnemyType").GetValue() as EnemyType;
                    if (enemy == null) continue;

                    // An enemy that is not the game's own is credited to the package that registered it.
                    bool loaded = Traverse.Create(extended).Property("ContentType").GetValue()?.ToString() != "Vanilla";
                    // OfExtended may give null, which the DawnLib pass below treats as no name
                    // yet.
                    credits[enemy] = loaded ? OfExtended(extended, teams) : Vanilla;
                }
            }

            Type content = Reflect.Find("Dawn.LethalContent");
            object enemies = content == null ? null : AccessTools.Field(content, "Enemies")?.GetValue(null);
            IEnumerable infos = enemies == null ? null : Traverse.Create(enemies).Property("Values").GetValue() as IEnumerable;
            if (infos != null)
                foreach (object info in infos)
                {
                    if (info == null) continue;
                    EnemyType enemy = Traverse.Create(info).Property("EnemyType").GetValue() as EnemyType;
                    if (enemy == null) continue;
                    // A name LLL already gave is kept.
                    if (credits.TryGetValue(enemy, out string have) && have != null) continue;
                    string space = Traverse.Create(info).Property("Key").Property("Namespace").GetValue() as string;
                    // The game's own namespace marks an enemy as vanilla.
                    credits[enemy] = space == "lethal_company" ? Vanilla : Clean(space);
                }
        }
        catch (Exception error)
        {
            Plugin.WarnOnce("Could not read who made the enemies: " + error.Message);
        }
        return credits;
    }

    internal static string OfEnemy(EnemyType enemy, Dictionary<EnemyType, string> credits)
    {
        if (enemy == null) return Unknown;

        // The file its AI came in, when that is not the game's own.
        try
        {
            EnemyAI ai = enemy.enemyPrefab == null ? null : enemy.enemyPrefab.GetComponent<EnemyAI>();
            System.Reflection.Assembly owner = ai == null ? null : ai.GetType().Assembly;
            // An AI type from the game's own assembly says nothing about its package, so the
            // credits are asked instead. A file under the plugins folder wins over any credit.
            if (owner != null && owner != typeof(EnemyAI).Assembly)
            {
                string team = TeamOfPath(owner.Location);
                if (team != null) return team;
            }
        }
        catch (Exception) { }

        // No credit reads as the game's own; only a null enemy is unknown.
        return credits.TryGetValue(enemy, out string found) && found != null ? found : Vanilla;
    }

    internal static string Clean(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return null;
        string team = name.Replace('_', ' ').Trim().ToUpperInvariant();
        // Placeholder authors give null so the caller's next fallback is tried. The name is
        // already in capitals, so one test covers every casing.
        return team.StartsWith("UNKNOWN") || team == "UNSPECIFIED" ? null : Spelled(team);
    }
}
