using System;
using System.Collections.Generic;
using UnityEngine;

namespace ClickableTerminal;

/// <summary>
/// Which hidden moons the player has seen, kept between games. Kept per save, in the
/// save file the game already writes, so it goes away with the save: deleting a save
/// forgets it, with nothing to clean up by hand. Only the host's list is kept.
/// </summary>
internal static class MoonMemory
{
    private const string Key = "ClickableTerminal_FlownTo";

    /// <summary>
    /// The list is kept only under the two settings that use it.
    /// </summary>
    private static bool Wanted =>
        Settings.ShowHiddenMoons.Value == ShowHidden.AfterOrbit ||
        Settings.ShowHiddenMoons.Value == ShowHidden.Mystery;

    /// <summary>The moon is orbited, so it has been seen from up close.</summary>
    internal static void RememberFlight(SelectableLevel level)
    {
        if (!Wanted || level == null) return;
        Load();
        Flown.Add(KeyOf(level));
    }

    internal static bool HasFlownTo(SelectableLevel level)
    {
        Load();
        return level != null && Flown.Contains(KeyOf(level));
    }

    internal static void Save()
    {
        string saveName = SaveName();
        // Only a host with a named save writes. Clients never save.
        if (!Wanted || !Hosting() || saveName == null) return;
        Load();
        try { ES3.Save(Key, string.Join(",", Flown), saveName); }
        catch (Exception e) { Plugin.Log.LogWarning("Could not save the moons flown to: " + e.Message); }
    }

    internal static void Forget()
    {
        Flown.Clear();
        // Clearing loadedFor makes the next Load read the save again.
        loadedFor = null;
    }

    private static void Load()
    {
        string saveName = SaveName();
        // Clients load under a fixed "client" marker: their list starts empty and is never read
        // from disk.
        string wanted = Hosting() ? saveName : "client";
        // The list is loaded once per save name. Without a save name while hosting, it is left as
        // it is.
        if (wanted == null || wanted == loadedFor) return;
        loadedFor = wanted;
        Flown.Clear();
        if (!Hosting()) return;
        try
        {
            // Stored as the names joined by commas.
            foreach (string name in ES3.Load(Key, saveName, "").Split(','))
                if (name.Trim().Length > 0) Flown.Add(name.Trim());
        }
        catch (Exception e) { Plugin.Log.LogWarning("Could not read the moons flown to: " + e.Message); }
    }

    private static string KeyOf(SelectableLevel level) => Commands.Normalize(MoonsPage.NameOf(level));

    private static string SaveName()
    {
        string name = GameNetworkManager.Instance != null ? GameNetworkManager.Instance.currentSaveFileName : null;
        return string.IsNullOrEmpty(name) ? null : name;
    }

    private static bool Hosting() => GameNetworkManager.Instance != null && GameNetworkManager.Instance.isHostingGame;

    private static readonly HashSet<string> Flown = new HashSet<string>();
    private static string loadedFor;
}
