/*
 * Builds a page of interior choices from the terminal's "setinside" keywords and shows which one
 * is in force. Each row submits its keyword's command. Whether a row counts as selected is read
 * live from the mod's static fields through reflection, or, when those cannot be read, from the
 * last command clicked here.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using HarmonyLib;

namespace ClickableTerminal;

// A page for the Selectable Interiors mod: pick the interior forced on the
// next moon from its "setinside" keywords.
internal static class SelectableInteriorsPage {
    internal const string Guid = "NoteBoxz.SelectableInteriors";

    internal const string ListCommand = "listinside";
    private const string SetCommand = "setinside ";

    // When the mod's fields cannot be read, the last clicked command stands
    // for the current choice.
    private static string clicked;
    private static Type plugin;
    private static bool complained;

    internal static bool Owns(string key) => key == ListCommand || key.StartsWith("setinside");

    internal static MenuPage Build(Terminal terminal) {
        // Without a terminal or its keyword list there is no page, and null is returned.
        TerminalKeyword[] keywords = terminal != null && terminal.terminalNodes != null
                                         ? terminal.terminalNodes.allKeywords
                                         : null;
        if (keywords == null) return null;

        MenuPage page = Navigator.MenuLook(terminal, new MenuPage { Title = "INTERIORS" });
        // "none" and "fullrandom" come first, then the interiors by number.
        SortedDictionary<int, MenuEntry> picks = new();
        List<MenuEntry> specials = [];
        string current = "none";
        foreach (TerminalKeyword keyword in keywords) {
            if (keyword == null || keyword.word == null || !keyword.word.StartsWith(SetCommand) ||
                keyword.specialKeywordResult == null) continue;
            // Name and id come from the text the keyword prints: "Forcing Interior Foo (3) to be
            // loaded" gives name Foo and id 3.
            Match answer = Answer.Match(keyword.specialKeywordResult.displayText ?? "");
            if (answer.Success && int.TryParse(answer.Groups[2].Value, out int id)) {
                string name = answer.Groups[1].Value;
                string command = keyword.word;
                Func<bool> chosen = () => Readable()
                                              ? !FullRandom() && Forced() == id
                                              : clicked == command;
                picks[id] = Row(terminal, name, command, chosen);
                // The summary stays "none" unless an interior or full random is found selected;
                // the last such one wins.
                current = chosen() ? name : current;
            } else if (keyword.word == SetCommand + "none") {
                string command = keyword.word;
                // Inserted at the front so "none" comes before "fullrandom" whatever order the
                // keywords are in.
                specials.Insert(0, Row(terminal, "No forced interior", command,
                                       () => Readable() ? !FullRandom() && Forced() < 0 : clicked == command));
            } else if (keyword.word == SetCommand + "fullrandom") {
                string command = keyword.word;
                Func<bool> chosen = () => Readable() ? FullRandom() : clicked == command;
                specials.Add(Row(terminal, "Fully random", command, chosen));
                current = chosen() ? "fully random" : current;
            }
        }

        page.Summary = "Interior of the next moon: " + current;
        if (picks.Count == 0 && specials.Count == 0) {
            page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
            page.Entries.Add(new MenuEntry { Label = "No interiors to pick from yet." });
            return page;
        }

        page.Entries.AddRange(specials);
        // A blank header separates the two groups only when both have rows.
        if (specials.Count > 0 && picks.Count > 0) page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
        page.Entries.AddRange(picks.Values);
        return page;
    }

    // Clicking submits the command; if that opened a page of its own, the
    // view goes back to this one.
    private static MenuEntry Row(Terminal terminal, string name, string command, Func<bool> picked) => new() {
        Label = name,
        LiveLabel = () => picked() ? "> " + name + "  (selected)" : name,
        Click = () => {
            View from = Navigator.Current;
            // Recorded before submitting, so the row reads as chosen when the mod's fields cannot
            // be read.
            clicked = command;
            Commands.Submit(terminal, command);
            // If the command opened another view, one step back returns to this page.
            if (Navigator.Current != from) Navigator.Back(terminal);
        }
    };

    /// <summary>
    /// The fields count as readable when LVidForceing holds an int; otherwise Forced gives -1.
    /// </summary>
    private static bool Readable() => Read("LVidForceing") is int;

    private static int Forced() => Read("LVidForceing") is int value ? value : -1;

    private static bool FullRandom() => Read("FullRandom") is bool value && value;

    private static object Read(string field) {
        try {
            // The plugin type is kept once found; while null it is looked up again on each read,
            // first from the loaded plugin, then by full name.
            plugin ??= Chainloader.PluginInfos.TryGetValue(Guid, out BepInEx.PluginInfo info) && info.Instance != null
                               ? info.Instance.GetType()
                               : Reflect.Find("SelectableInteriors.SelectableInteriors");
            return plugin?.GetField(field, AccessTools.all)?.GetValue(null);
        } catch (Exception exception) {
            // Only the first failure is logged, so a page redrawn often does not flood the log.
            if (!complained) {
                complained = true;
                Plugin.Log.LogWarning($"Interiors: cannot read the mod's '{field}': {exception}");
            }

            return null;
        }
    }

    internal static readonly Regex
        Answer = new(@"^Forcing Interior (.+) \((\d+)\) to be loaded", RegexOptions.Compiled);
}
