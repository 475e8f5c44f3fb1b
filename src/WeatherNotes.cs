/*
 * Gives the player-facing description of a weather, looked up by the weather's name. For checks
 * the notes read from a text file in the BepInEx config folder first, and then the built-in table.
 * When several built-in entries share a name, it takes the first whose package folder is found
 * under the plugins folder, or else the first one listed. Names are compared through Key, so
 * spacing, punctuation and case never stop a match. The file is read once, on the first lookup,
 * and the result is cached in a static list that this class never re-reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ClickableTerminal;

/// <summary>
/// What a weather does, for players. It belongs to the WEATHER, not to any one moon: every
/// moon with that weather gets the same line.
///
/// Anything written in config\dev.seldatec.ClickableTerminal.weathers.txt wins over this
/// list, so a line that is wrong for someone's pack is corrected there. Where two mods
/// bring a weather of the same name, the one that is installed is taken.
/// </summary>
internal static class WeatherNotes
{
    /// <summary>
    /// One weather's description. Only the built-in entries fill in Mod and Package; entries read
    /// from the player's file carry just Weather and Text.
    /// </summary>
    internal class Note
    {
        internal string Weather;
        internal string Mod;
        /// <summary>
        /// Null for the game's own weathers and for notes from the file. Installed returns false
        /// for null, so such a note is only ever chosen as the fallback.
        /// </summary>
        internal string Package; // The folder under BepInEx\plugins. How it is recognised among several.
        internal string Text;
    }

    /// <summary>
    /// Built-in entry for a base-game weather. It leaves Package null, so the installed check never
    /// picks it over a mod's entry.
    /// </summary>
    private static Note Vanilla(string weather, string text) =>
        new Note { Weather = weather, Mod = "the game", Text = text };

    /// <summary>
    /// Built-in entry that belongs to a mod. Package is matched against folder names under the
    /// plugins path.
    /// </summary>
    private static Note Mod(string weather, string mod, string package, string text) =>
        new Note { Weather = weather, Mod = mod, Package = package, Text = text };


    /// <summary>
    /// Order matters among entries with the same Key. When none of their packages is found, the
    /// earliest one is used. Acid Rain and Meteor Shower each appear twice here. Orage and Orange
    /// have different keys, so each has its own entry even though the text is the same.
    /// </summary>
    private static readonly Note[] Builtin = new[]
    {
        Vanilla("None", "Clear skies. Nothing out of the ordinary."),
        Vanilla("Rainy", "Rain softens the ground: patches of quicksand form outside and pull down whoever walks into them."),
        Vanilla("Stormy", "Lightning strikes outside, drawn to metal. When scrap you carry starts to crackle, drop it."),
        Vanilla("Foggy", "Thick fog outside. You see much less far."),
        Vanilla("Flooded", "The water rises through the day and floods the low ground outside. You can drown in it."),
        Vanilla("Eclipsed", "Night all day. More creatures roam outside, and they are out from the moment you land."),
        Vanilla("DustClouds", "Clouds of dust outside. You see much less far."),

        Mod("Forsaken", "Wesley's Weathers", "Magic_Wesley-Wesleys_Weathers",
            "Set foot on this forsaken land and you will come back changed."),
        Mod("Hallowed", "Wesley's Weathers", "Magic_Wesley-Wesleys_Weathers",
            "The spirit of Halloween, everywhere, all the time."),
        Mod("Hurricane", "Wesley's Weathers", "Magic_Wesley-Wesleys_Weathers",
            "Strong winds, heavy rain, and trees."),
        Mod("Earthquakes", "Wesley's Weathers", "Magic_Wesley-Wesleys_Weathers",
            "A violent force of nature shakes the ground."),
        Mod("Minefield", "Wesley's Weathers", "Magic_Wesley-Wesleys_Weathers",
            "The ground beeps. Watch where you step."),

        Mod("Cloudy", "MrovWeathers", "mrov-MrovWeathers",
            "Clouds cover the sky and the outside is darker."),
        Mod("Blackout", "MrovWeathers", "mrov-MrovWeathers",
            "Every light in the facility is off."),

        Mod("Blood Moon", "Legend Weathers", "Zigzag-LegendWeathers",
            "Creatures spawn more often and come back to life seconds after they die. The fog clears. Kills can leave Blood Stones."),
        Mod("Majora Moon", "Legend Weathers", "Zigzag-LegendWeathers",
            "A moon is falling on the planet: more scrap than usual, but the ship leaves on its own before the crash."),

        Mod("Winter", "Zeranos", "luakite-Zeranos_Moon",
            "Winter on Zeranos: snow and a cold wind."),
        Mod("Autumn", "Zeranos", "luakite-Zeranos_Moon",
            "Autumn on Zeranos: the trees turn."),
        Mod("Murrey Moon", "Zeranos", "luakite-Zeranos_Moon",
            "A red moon hangs in the sky."),
        Mod("Radioactive Zones", "Zeranos", "luakite-Zeranos_Moon",
            "Radioactive patches appear around the moon. Standing in one hurts; a ticking warns you when you are close."),

        Mod("Heatwave", "LethalElements", "LethalElements",
            "Scorching heat outside drains stamina and slows its recovery. The air shimmers."),
        Mod("Solar Flare", "LethalElements", "LethalElements",
            "Radiation from the sun scrambles walkie-talkies, the radar map, the teleporter and the signal translator, and drains batteries. Strong flares jam the facility's doors. Radar boosters help."),
        Mod("Snowfall", "LethalElements", "LethalElements",
            "Snow piles up through the day and slows everyone down. Stay too long in deep snow and you freeze. Water freezes over."),
        Mod("Blizzard", "LethalElements", "LethalElements",
            "Snowfall with freezing winds that push you around and give you frostbite, and a wave of cold now and then."),
        Mod("Toxic Smog", "LethalElements", "LethalElements",
            "Thick fog, and clouds of poison gas inside and out."),

        Mod("Black Fog", "Black Fog Weather", "DemonMae-Black_Fog_Weather",
            "A black fog that follows you even inside, and something watches from it. It lifts around 3 PM."),
        Mod("Blue", "Blue", "Generic_GMD-Blue",
            "Everything turns blue."),
        Mod("Gusty", "Kenji's Weathers", "rectorado-Kenjis_Weathers",
            "Violent gusts of wind outside every now and then."),
        Mod("Infested", "Kenji's Weathers", "rectorado-Kenjis_Weathers",
            "Bugs of many kinds infest the moon, a new threat while you gather scrap."),
        Mod("Acid Rain", "Kenji's Weathers", "rectorado-Kenjis_Weathers",
            "Bursts of acid rain hurt anyone caught outside. Listen for it and take cover."),

        Mod("Snow", "Legmr_Moon", "Legmr-Legmr_Moon",
            "Freezing cold outside: you slow down, your view narrows, and at the worst you cannot sprint and start to freeze. Warm up inside, in the ship, or close to big creatures."),
        Mod("Glow Bugs", "Legmr_Moon", "Legmr-Legmr_Moon",
            "A darker sky and more creatures. A swarm of glow bugs follows one player at a time, and every creature goes after whoever has it."),
        Mod("FireSmog", "Legmr_Moon", "Legmr-Legmr_Moon",
            "Fires break out on the ground, grow and die down. Standing in one burns."),

        Mod("Temporal Storm", "TemporalStorm", "mr_hat-TemporalStorm",
            "Instability rises through the day: rifts open and let creatures through, rust hazards grow outside, metal scrap rusts (some turns temporal and worth more), and the Thunderlord roars."),
        Mod("Acid Flood", "Tony's Moons Remade", "Tony_Opic-Tonys_Moons_Remade",
            "The water rises through the day like Flooded, but it is acid: standing in it hurts. Acid rain falls too."),

        Mod("Anomaly", "Generic Weathers", "Generic_GMD-Generic_Weathers",
            "Now and then the ground lets go of you: bursts that pull you up into the sky."),
        Mod("Downpour", "Generic Weathers", "Generic_GMD-Generic_Weathers",
            "Bursts of heavy rain and loud wind every now and then."),
        Mod("Radiation", "Generic Weathers", "Generic_GMD-Generic_Weathers",
            "Some scrap inside is swapped for irradiated pieces: they are worth more, but their value decays over time."),
        Mod("Slimy", "Generic Weathers", "Generic_GMD-Generic_Weathers",
            "The whole moon is coated in slime."),

        Mod("Paranoia", "InsanityMod", "Meeee-InsanityMod",
            "Insanity rises faster inside the facility, and creatures are more active."),

        Mod("Echo Curse", "EchoCurse Weather", "vtl0-EchoCurse_Weather",
            "Creatures hear half again as far, more of them come inside and out, and clouds darken the sky."),
        Mod("Rapture", "Rapture Weather", "Generic_GMD-Rapture_Weather",
            "From 9 AM, a rapture sweeps the moon every two hours."),
        Mod("Torpid", "Beef's Curious Climates", "MrSaltedBeef-BeefsCuriousClimates",
            "A purple gas: breathing it drains stamina and makes you see and hear things."),
        Mod("Sunshower", "Beef's Curious Climates", "MrSaltedBeef-BeefsCuriousClimates",
            "Gentle rain under a rainbow. Running over a puddle makes you slip and drop what you carry."),
        Mod("Wither Storm", "Wither Storm Weather", "Tony_Opic-Wither_Storm_Weather",
            "The Wither Storm from Minecraft: Story Mode comes to the moon."),

        Mod("Orage", "Orage", "Generic_GMD-Orage",
            "Everything turns orange, with an orange haze over the ground."),
        Mod("Orange", "Orage", "Generic_GMD-Orage",
            "Everything turns orange, with an orange haze over the ground."),
        Mod("Moonlight", "Moon WakeUp", "BakaMODs-MoonWakeUp",
            "Night all day, and a giant awakened moon sweeps the ground with its eyes. Stay out of its light."),
        Mod("Meteor Shower", "Meteor Showers as a Weather", "BabyblueSheep-Meteor_Showers_as_a_Weather",
            "From 8:30 AM to 9:30 PM a meteor falls every few seconds."),
        Mod("Acid Rain", "AcidRain", "TheBoys8D-AcidRain",
            "Acid rain hurts players and creatures and corrodes scrap."),
        Mod("Tornado", "Code Rebirth", "XuXiaolan-CodeRebirth",
            "A tornado pulls in and throws whoever gets close outside."),
        Mod("Meteor Shower", "Code Rebirth", "XuXiaolan-CodeRebirth",
            "Meteorites rain down, so keep an eye on the sky. Rare crystals can be found where they land."),
        Mod("Night Shift", "Code Rebirth", "XuXiaolan-CodeRebirth",
            "Only on Oxyde. The weather itself adds no effects."),
        Mod("Hell", "Hell Weather", "stormytuna-HellWeather",
            "Every weather the moon can have, all at once: rain, storm, fog, flood and eclipse."),
        Mod("Whimsical", "Whimsical Weather", "Bobbie-WhimsicalWeather",
            "The world turns bright and rainbow-coloured, like Pyrovision: no blood, higher voices, and some items and creatures look different. Has flashing lights."),
    };

    /// <summary>
    /// Kept in the BepInEx config folder, next to the other config files.
    /// </summary>
    private static string FilePath => System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "dev.seldatec.ClickableTerminal.weathers.txt");

    /// <summary>
    /// Keeps only letters and digits, lower-cased. For example, "Blood Moon" and "blood-moon" both
    /// become "bloodmoon", and a null name becomes "". char.IsLetterOrDigit also keeps letters
    /// outside ASCII.
    /// </summary>
    internal static string Key(string name) => new string((name ?? "").Where(char.IsLetterOrDigit).Select(char.ToLowerInvariant).ToArray());

    /// <summary>
    /// The note for a weather: the player's own file first, then the built-in list.
    /// Null where neither knows it.
    /// </summary>
    internal static Note For(string weather)
    {
        string key = Key(weather);
        // LastOrDefault means that if the file names a weather twice, the later line wins. A file
        // line whose text after '=' is empty still counts as a note and replaces the built-in one.
        // The installed check only runs when the file has no line for the weather.
        return Added().LastOrDefault(note => Key(note.Weather) == key) ?? Known(weather, Installed);
    }

    /// <summary>The built-in note for a weather: where several mods name it, installed tells which one is there.</summary>
    internal static Note Known(string weather, Func<string, bool> installed)
    {
        string key = Key(weather);
        // The same Key match as in For, so a built-in name and the game's name need not agree on
        // spaces or case.
        List<Note> named = Builtin.Where(note => Key(note.Weather) == key).ToList();
        // With no match this returns null, and with one match it returns that entry. With several,
        // it takes the first entry whose package test passes, and falls back to named[0] when none
        // passes. The test is a parameter so that callers can supply their own in place of the
        // folder scan.
        return named.Count > 1 ? named.FirstOrDefault(note => installed(note.Package)) ?? named[0] : named.FirstOrDefault();
    }

    private static bool Installed(string package)
    {
        // Any IO failure counts as not installed, so Known falls back to the first entry listed.
        try
        {
            // Case-insensitive substring match on each folder directly under the plugins path.
            // "lethalelements" matches a folder named "Someone-LethalElements", for example. The
            // folder list is scanned again on every call and is not cached.
            return package != null && System.IO.Directory.Exists(BepInEx.Paths.PluginPath) &&
                System.IO.Directory.GetDirectories(BepInEx.Paths.PluginPath)
                    .Any(folder => System.IO.Path.GetFileName(folder).IndexOf(package, StringComparison.OrdinalIgnoreCase) >= 0);
        }
        catch (Exception) { return false; }
    }

    /// <summary>
    /// Null until Added first runs. After that it holds the parsed notes, possibly none, and is not
    /// rebuilt.
    /// </summary>
    private static List<Note> added;

    private static List<Note> Added()
    {
        if (added != null) return added;
        // Assigned before the try block. A read that fails partway therefore keeps the lines
        // already parsed and is not attempted again, and the warning is given once.
        added = new List<Note>();
        try
        {
            if (!System.IO.File.Exists(FilePath))
            {
                // The template holds only comment lines. The first run therefore gives no notes,
                // and the player's edits show up only after a restart, because the empty list is
                // already cached.
                System.IO.File.WriteAllLines(FilePath, new[]
                {
                    "# What a weather does, as the terminal tells it. One weather a line: Weather name = what it does",
                    "# A weather written here replaces what the terminal knows about it. Example:",
                    "# Foggy = Thick fog outside. Bring a flashlight.",
                });
                // Nothing to read, since the file was just written.
                return added;
            }
            foreach (string line in System.IO.File.ReadAllLines(FilePath))
            {
                // Only the first '=' splits the line. "Foggy = Thick fog = dense" gives the
                // weather "Foggy" and the text "Thick fog = dense".
                int split = line.IndexOf('=');
                // Skips comment lines, including ones indented with spaces. It also skips lines
                // with no '=' at all and lines that start with '=', which would have an empty
                // weather name.
                if (line.TrimStart().StartsWith("#") || split <= 0) continue;
                // The weather name is kept exactly as written. It is matched later through Key, so
                // "foggy" and "Foggy" in the file are treated as the same weather.
                added.Add(new Note { Weather = line.Substring(0, split).Trim(), Text = line.Substring(split + 1).Trim() });
            }
        }
        catch (Exception e) { Plugin.WarnOnce("The weather notes could not be read: " + e.Message); }
        return added;
    }
}
