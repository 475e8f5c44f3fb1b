using System;
using System.Collections.Generic;
using UnityEngine;

namespace ClickableTerminal;

/// <summary>
/// Commands that no menu shows a player: those other mods add through the API, those the
/// player lists in the settings, and those of interactive terminal apps. A command that is
/// already known, or hidden, is left out.
/// </summary>
internal static class Discovery
{
    internal static List<MenuEntry> Unlisted(Terminal terminal, HashSet<string> known)
    {
        List<MenuEntry> found = new List<MenuEntry>();
        // Sources are taken in this order, and the first one to claim a command keeps it: mod API
        // entries, then the settings, then interactive apps.
        foreach (MenuEntry added in Api.TerminalMenu.Added)
            Add(found, known, added.Label, added.Command, added.Description);
        // Settings are Label=command pairs separated by ';'. Only the first '=' splits, so a
        // command may contain more of them. A pair without '=' is dropped.
        foreach (string pair in Settings.ExtraCommands.Value.Split(';'))
        {
            string[] parts = pair.Split(new[] { '=' }, 2);
            if (parts.Length == 2) Add(found, known, parts[0].Trim(), parts[1].Trim(), null);
        }
        foreach (string word in InteractiveTerminal.Commands())
            Add(found, known, word, word, null);
        return found;
    }

    private static void Add(List<MenuEntry> found, HashSet<string> known, string label, string command, string description)
    {
        // known gets every command added in its normalized form, so a repeat is skipped.
        if (string.IsNullOrWhiteSpace(label) || string.IsNullOrWhiteSpace(command) ||
            KnownCommands.IsHidden(command) || !known.Add(Commands.Normalize(command))) return;
        found.Add(new MenuEntry { Label = label.ToUpperInvariant(), Command = command, Description = description });
    }
}

/// <summary>
/// Reads a help page the terminal shows into entries. A line that starts with '>' is a
/// command, and the lines under it, up to a blank one, say what it does. A command that
/// takes an argument in brackets is prefilled rather than run.
/// </summary>
internal static class HelpParser
{
    /// <summary>
    /// Rich-text tags, which say nothing the parser needs.
    /// </summary>
    private static readonly System.Text.RegularExpressions.Regex Tags =
        new System.Text.RegularExpressions.Regex("<[^>]+>", System.Text.RegularExpressions.RegexOptions.Compiled);

    private static readonly char[] ArgumentStart = { '[', '{', '(' };

    internal static List<MenuEntry> Parse(string text)
    {
        List<MenuEntry> entries = new List<MenuEntry>();
        MenuEntry current = null;
        foreach (string raw in text.Split('\n'))
        {
            // Tags are removed before the '>' test, so a coloured heading still counts.
            string line = Tags.Replace(raw, "").Trim();
            // A blank line ends the description.
            if (line.Length == 0) { current = null; continue; }
            if (line[0] == '>')
            {
                current = FromHeading(line.Substring(1).Trim().TrimEnd(':'));
                if (current != null) entries.Add(current);
            }
            // A line under a heading is what it does.
            else if (current != null)
                current.Description = current.Description == null ? line : current.Description + " " + line;
        }

        return entries;
    }

    private static MenuEntry FromHeading(string heading)
    {
        int group = heading.IndexOf(" / ", StringComparison.Ordinal);
        if (group > 0) heading = heading.Substring(0, group).Trim();
        int start = heading.IndexOfAny(ArgumentStart);
        // A heading that is only an argument gives no entry, and its description lines are
        // dropped.
        if (heading.Length == 0 || start == 0) return null;
        MenuEntry entry = new MenuEntry { Label = heading.ToUpperInvariant() };
        // "SCAN [moon]" becomes the label SCAN [MOON], prefilling "scan ". "STORE:" becomes the
        // command store.
        if (start > 0)
            // The command up to its argument, which the player writes.
            entry.Prefill = heading.Substring(0, start).Trim().ToLowerInvariant() + " ";
        else
            entry.Command = heading.ToLowerInvariant();
        return entry;
    }
}
