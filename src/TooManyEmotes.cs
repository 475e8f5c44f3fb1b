/*
 * Turns the text printed by the TooManyEmotes store into a page. Each "* name // price" line
 * becomes an entry that types "emote <name>", unless its price text says purchased; then it is
 * dimmed, shows "owned" and has no command. Balance lines are joined into the summary. The first
 * other text line becomes the summary if nothing came before it. Build returns null when nothing
 * was recognised; IsStore only checks for the header and a "//".
 */
using System;
using System.Text.RegularExpressions;

namespace ClickableTerminal;

// An emote store is what a mod's own command prints when it has one or more: a list of
// items, a price each, as "* name // price" lines.
static class TooManyEmotesStore
{
    private const string Header = "[TooManyEmotes]";
    private static readonly Regex Tags = new Regex(@"<[^>]+>", RegexOptions.Compiled);

    // Matched against the lines with their tags stripped.
    internal static readonly Regex Entry = new(@"^\s*\*\s*(.+?)\s*//\s*(.+?)\s*$", RegexOptions.Compiled);
    internal static readonly Regex Balance = new(@"^Remaining (.+?) balance:\s*(.+?)\.?$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    internal static bool IsStore(string printed) => printed.Contains(Header) && printed.Contains("//");

    internal static MenuPage Build(Terminal terminal, string printed, string back)
    {
        var page = new MenuPage { Title = "EMOTES", Dense = true };
        page.Columns.Add(new Column { Header = "NAME" });
        page.Columns.Add(new Column { Header = "PRICE", Chars = 13, AlignRight = true });

        foreach (var raw in printed.Split('\n'))
        {
            var line = Tags.Replace(raw, "").Trim();
            var match = Entry.Match(line);
            if (match.Success)
            {
                var emote = match.Groups[1].Value;
                var price = match.Groups[2].Value;
                // Any price text containing "purchased", in any letter case, marks the emote as
                // owned.
                var owned = price.IndexOf("purchased", StringComparison.OrdinalIgnoreCase) >= 0;
                // Matching the raw line keeps any tags in the label of an unowned emote. If tags
                // stand before the "*", this match fails and the stripped name is used instead.
                var indented = Entry.Match(raw.Trim());
                // The command always uses the stripped name, lower-cased: "* Dab // $50" types
                // "emote dab".
                page.Entries.Add(new()
                {
                    Label = indented.Success && !owned ? indented.Groups[1].Value : emote,
                    Command = owned ? null : "emote " + emote.ToLowerInvariant(),
                    Dim = owned,
                    Cells = new[] { owned ? "owned" : price },
                });
                continue;
            }

            var balance = Balance.Match(line);
            if (balance.Success)
            {
                // "Remaining X balance: Y." becomes "X: Y" with the first letter capitalised; the
                // lazy group and optional "\.?" drop the final period. Several balances are joined
                // with three spaces.
                var note = Capital(balance.Groups[1].Value) + ": " + balance.Groups[2].Value;
                page.Summary = page.Summary == null ? note : page.Summary + "   " + note;
                continue;
            }

            // A fallback summary is taken only before any entry or summary exists. Lines starting
            // with "[" or "-", and the bare word "Store", are skipped.
            if (line.Length > 0
                && !line.StartsWith("[")
                && !line.StartsWith("-")
                && line != "Store"
                && page.Entries.Count == 0
                && page.Summary == null)
            {
                page.Summary = line;
            }
        }

        // Nothing recognised gives null rather than a page holding only a back button.
        if (page.Entries.Count == 0 && page.Summary == null)
        {
            return null;
        }

        // A blank header as spacer, then a back entry naming the previous page when one is given.
        page.Entries.Add(new() { Label = "", IsHeader = true });
        page.Entries.Add(new()
        {
            Label = back != null ? "[ BACK TO " + back + " ]" : "[ BACK ]",
            Click = () => Navigator.Back(terminal),
        });
        return page;
    }

    // The labels are shown lower-cased; a label is nicer with its first letter up.
    private static string Capital(string text) =>
        text.Length > 0 ? char.ToUpperInvariant(text[0]) + text.Substring(1) : text;
}
