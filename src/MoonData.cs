using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace ClickableTerminal;

// Who made each moon, the tags it was given, and whether it is hidden, locked or in the rotation.
//
// Everything is reached by reflection under the other mods' own names, so this runs whether or not
// they are installed; a mod that cannot be read is skipped with a warning.
internal class MoonData
{
    /// <summary>
    /// Starts far in the past so the first Read never counts as recent.
    /// </summary>
    private static float lastAt = -100f;

    internal const string Vanilla = "VANILLA";

    internal bool LevelLoader;
    internal const string Rotation = "ROTATION";
    internal bool Rotating;

    internal readonly Dictionary<SelectableLevel, HashSet<string>> Tags = new Dictionary<SelectableLevel, HashSet<string>>();
    internal readonly HashSet<SelectableLevel> Hidden = new HashSet<SelectableLevel>();
    internal readonly HashSet<SelectableLevel> Locked = new HashSet<SelectableLevel>();
    internal readonly Dictionary<SelectableLevel, string> Authors = new Dictionary<SelectableLevel, string>();
    internal readonly HashSet<SelectableLevel> Drawn = new HashSet<SelectableLevel>();
    private static MoonData last;

    // A read within three seconds of the last one is given the last one, so asking for the moons
    // twice in a row does not work out every moon's origin again.
    internal static MoonData Read()
    {
        float now = Time.realtimeSinceStartup;
        // Real time since startup, so the time scale has no effect on the three seconds.
        if (last != null && now - lastAt < 3f) return last;

        MoonData data = new MoonData();
        // Order matters: authors from LethalLevelLoader stand, and DawnLib only fills levels still
        // without one.
        Try(data.ReadLevelLoader, "LethalLevelLoader");
        Try(data.ReadDawnLib, "DawnLib");
        Try(data.ReadRotation, "TooManyMoons");
        last = data;
        lastAt = now;
        return data;
    }

    private void ReadLevelLoader()
    {
        Type entries = Reflect.Find("LethalLevelLoader.PatchedContent");
        IEnumerable all = entries == null ? null : AccessTools.Property(entries, "ExtendedLevels")?.GetValue(null) as IEnumerable;
        if (all == null) return;

        // Set as soon as the list can be read, even if it is empty. MoonsPage then trusts
        // IsRouteHidden instead of catalogue absence.
        LevelLoader = true;
        Dictionary<object, string> teams = Origins.ModTeams();

        foreach (object extended in all)
        {
            if (extended == null) continue;
            SelectableLevel level = Traverse.Create(extended).Property("SelectableLevel").GetValue() as SelectableLevel;
            if (level == null) continue;

            // Only a true bool marks a moon. A missing property leaves it unmarked.
            if (Traverse.Create(extended).Property("IsRouteHidden").GetValue() is bool hidden && hidden) Hidden.Add(level);
            if (Traverse.Create(extended).Property("IsRouteLocked").GetValue() is bool locked && locked) Locked.Add(level);

            // A moon that is not the game's own is credited to the package that registered it.
            bool loaded = Traverse.Create(extended).Property("ContentType").GetValue()?.ToString() != "Vanilla";
            // One LLL cannot name is left for DawnLib to credit.
            string author = loaded ? Origins.OfExtended(extended, teams) : Vanilla;
            if (author != null) Authors[level] = author;

            IEnumerable content = Traverse.Create(extended).Property("ContentTags").GetValue() as IEnumerable;
            if (content != null)
                foreach (object entry in content)
                {
                    if (entry == null) continue;
                    Add(level, Traverse.Create(entry).Field("contentTagName").GetValue() as string);
                }
        }
    }

    private void ReadDawnLib()
    {
        Type entries = Reflect.Find("Dawn.LethalContent");
        object moons = entries == null ? null : AccessTools.Field(entries, "Moons")?.GetValue(null);
        if (moons == null) return;

        IEnumerable all = Traverse.Create(moons).Property("Values").GetValue() as IEnumerable;
        if (all == null) return;

        foreach (object info in all)
        {
            if (info == null) continue;
            SelectableLevel level = Traverse.Create(info).Property("Level").GetValue() as SelectableLevel;
            if (level == null) continue;

            // A moon no other mod has credited is credited by the namespace it was registered under.
            if (!Authors.ContainsKey(level))
            {
                string space = Traverse.Create(info).Property("Key").Property("Namespace").GetValue() as string;
                // The "lethal_company" namespace is the game's own. A namespace Clean gives null
                // for also counts as vanilla.
                Authors[level] = space == "lethal_company" ? Vanilla : (Origins.Clean(space) ?? Vanilla);
            }

            IEnumerable allTags = Traverse.Create(info).Method("AllTags").GetValue() as IEnumerable;
            if (allTags != null)
                foreach (object tag in allTags)
                {
                    if (tag == null) continue;
                    Add(level, Traverse.Create(tag).Property("Key").GetValue() as string);
                }
        }
    }

    private void ReadRotation()
    {
        Type api = Reflect.Find("TooManyMoons.RotationApi");
        SelectableLevel[] levels = StartOfRound.Instance == null ? null : StartOfRound.Instance.levels;
        // Rotation is read only while the Active property is a true bool.
        if (api == null || levels == null || AccessTools.Property(api, "Active")?.GetValue(null) is not bool active || !active) return;

        MethodInfo drawn = AccessTools.Method(api, "IsDrawn");
        if (drawn == null) return;

        // Set even if no level turns out to be drawn.
        Rotating = true;
        foreach (SelectableLevel level in levels)
            if (level != null && drawn.Invoke(null, new object[] { level }) is bool yes && yes) Drawn.Add(level);
    }

    private void Add(SelectableLevel level, string tag)
    {
        // Blank tags are ignored. " Snowy_Moon" is stored as "snowy moon", so the same tag from
        // both mods collapses into one.
        if (string.IsNullOrWhiteSpace(tag)) return;
        if (!Tags.TryGetValue(level, out HashSet<string> all)) Tags[level] = all = new HashSet<string>();
        all.Add(tag.Trim().ToLowerInvariant().Replace('_', ' '));
    }

    private static void Try(Action read, string mod)
    {
        try
        {
            read();
        }
        catch (Exception error)
        {
            // One mod failing does not stop the others from being read.
            Plugin.WarnOnce("Could not read the moon data of " + mod + ": " + error.Message);
        }
    }
}
