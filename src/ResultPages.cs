/*
 * Turns what the terminal prints, or the purchase state it holds, into menu pages: a shortfall
 * notice, a receipt, a table of simulated chances, a notice or log of wrapped prose, a creature
 * file with the game's figures, and a question with one button per answer. The Is, Asks and Lists
 * tests look at a node or the printed text so a caller can pick a builder, and each builder strips
 * rich-text tags with the shared Tags pattern before matching. Log and Creature build on Document
 * and then insert entries at the top. All but Question end with AddBack, which adds a spacer and a
 * back button.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ClickableTerminal;

// The things the terminal says when something goes wrong, or when it also happens to print a paragraph.
// Every page this file builds uses the ordinary page. There is no second screen for them.
internal static class ResultPages
{
    /// <summary>
    /// Reads the terminal's total cost and group credits as they are at the time of the call and
    /// lays them out as label and value rows.
    /// </summary>
    internal static MenuPage CannotAfford(Terminal terminal, string back)
    {
        int price = terminal.totalCostOfItems;
        int credits = terminal.groupCredits;

        MenuPage page = new()
        {
            Title = "NOT ENOUGH CREDITS",
            HideHeads = true,
            Plain = true,
            Dialog = true,
            Columns = { new Column() },
        };
        // The value column for Fact rows; the label column is the one added in the initializer.
        page.Columns.Add(new Column { Chars = 12, AlignRight = true });
        page.Entries.Add(new MenuEntry { Label = "You cannot afford this.", Big = true });
        Space(page);
        Fact(page, "Cost", "$" + price);
        Fact(page, "Your credits", "$" + credits);
        // Clamped at zero, so a cost of 400 against 550 credits shows $0 rather than -$150.
        Fact(page, "Missing", "$" + Mathf.Max(0, price - credits));
        AddBack(page, terminal, back);
        return page;
    }

    // A confirmed purchase. It says what was bought and what is left, ship furniture and routes included.
    internal static bool IsReceipt(Terminal terminal, TerminalNode node)
    {
        // Confirmation nodes and nodes with override options are left out, so only the node
        // reached after confirming counts. Any buy field other than -1 qualifies; the reroute
        // field needs a value of 0 or more.
        return !node.isConfirmationNode && !node.overrideOptions
            && (node.buyItemIndex != -1 || node.buyVehicleIndex != -1
             || node.shipUnlockableID != -1 || node.buyRerouteToMoon >= 0);
    }

    internal static MenuPage Receipt(Terminal terminal, TerminalNode node, string back)
    {
        StartOfRound round = StartOfRound.Instance;
        Item[] shop = terminal.buyableItemsList;
        BuyableVehicle[] vehicles = terminal.buyableVehicles;
        // Null when there is no round or unlockables list, which skips the ship-unlockable branch.
        List<UnlockableItem> unlockables = round != null && round.unlockablesList != null
            ? round.unlockablesList.unlockables : null;

        string kind;
        string name;
        string note = null;

        // The branches are tried in this order, so a node with both a reroute and an item shows
        // the reroute. A reroute index outside the level list falls through to the later tests.
        if (node.buyRerouteToMoon >= 0 && round != null
            && node.buyRerouteToMoon < round.levels.Length)
        {
            kind = "Autopilot routed";
            name = MoonsPage.NameOf(round.levels[node.buyRerouteToMoon]);
        }
        else if (node.buyItemIndex != -1)
        {
            // An amount below 1 counts as one, so a single item shows no multiplier; an amount of
            // 3 of "Shovel" gives "Shovel  x3".
            int count = Mathf.Max(1, terminal.playerDefinedAmount);
            // Any index other than -1 reaches this branch, and one outside the shop list, negative
            // values included, is labelled "Survival kit".
            string item = node.buyItemIndex >= 0 && shop != null && node.buyItemIndex < shop.Length
                ? shop[node.buyItemIndex].itemName : "Survival kit";
            kind = "Order placed";
            name = count > 1 ? item + "  x" + count : item;
            note = terminal.numberOfItemsInDropship + " on the way. The dropship delivers on the hour.";
        }
        else if (node.buyVehicleIndex >= 0 && vehicles != null && node.buyVehicleIndex < vehicles.Length)
        {
            kind = "Order placed";
            name = vehicles[node.buyVehicleIndex].vehicleDisplayName;
            note = "The dropship delivers on the hour.";
        }
        else if (node.shipUnlockableID >= 0 && unlockables != null && node.shipUnlockableID < unlockables.Count)
        {
            kind = "Order placed";
            name = unlockables[node.shipUnlockableID].unlockableName;
        }
        else
        {
            // Null when no branch fits, for example a vehicle or unlockable index outside its
            // list, so callers must handle a null page.
            return null;
        }

        MenuPage page = new()
        {
            Title = "RECEIPT",
            HideHeads = true,
            Plain = true,
            Dialog = true,
        };
        page.Columns.Add(new Column());
        page.Columns.Add(new Column { Chars = 12, AlignRight = true });

        Space(page);
        page.Entries.Add(new MenuEntry { Label = kind, Big = true });
        Space(page);
        // The amount comes from the terminal's totalCostOfItems, not from a price looked up here.
        Fact(page, name, "$" + terminal.totalCostOfItems);
        Fact(page, "New balance", "$" + terminal.groupCredits);
        if (note != null)
        {
            Space(page);
            page.Entries.Add(new MenuEntry { Label = note, Dim = true });
        }

        AddBack(page, terminal, back);
        return page;
    }

    // "Simulate" reads back where things would end up and how likely each is. This is that reply,
    // drawn on the page.
    internal static bool ListsChances(string printed)
    {
        // Tags are removed before matching so colour markup cannot stop a match. One matching line
        // is enough.
        foreach (string raw in printed.Split('\n'))
        {
            if (Chance.IsMatch(Tags.Replace(raw, ""))) return true;
        }
        return false;
    }

    internal static MenuPage Chances(Terminal terminal, string printed, string back)
    {
        MenuPage page = new() { Title = "SIMULATE", HideHeads = true };
        page.Columns.Add(new Column());
        page.Columns.Add(new Column { Chars = 9, AlignRight = true });

        foreach (string raw in printed.Split('\n'))
        {
            // Trimmed so that the colon test for headers below sees the true last character.
            string line = Tags.Replace(raw, "").Trim();
            Match entry = Chance.Match(line);
            Match moon = Arrival.Match(line);

            // Each line is tested in turn as a chance row, then as the first arrival line, then as
            // a header. "* Main_entrance // Chance: 40 %" becomes the row "Main entrance" with
            // "40%".
            if (entry.Success)
            {
                Fact(page, Tidy(entry.Groups[1].Value), entry.Groups[2].Value.Replace(" ", ""));
            }
            else if (moon.Success && page.Summary == null)
            {
                // Only the first arrival line sets the summary; later ones fall through to the
                // header test.
                page.Summary = "Arrival at " + moon.Groups[1].Value;
            }
            else if (line.Length > 1 && line.EndsWith(":") && !line.Contains("//"))
            {
                // Spacers go between sections, never above the first entry.
                if (page.Entries.Count > 0)
                {
                    Space(page);
                }
                page.Entries.Add(new MenuEntry { Label = line.TrimEnd(':'), IsHeader = true });
            }
        }

        AddBack(page, terminal, back);
        return page;
    }

    // "purchase confirmed" and "cannot parse your answer". Nothing to click.
    internal static bool IsProse(string printed)
    {
        // Stays false when every line is blank, so empty or whitespace-only text is not prose.
        bool any = false;
        foreach (string raw in printed.Split('\n'))
        {
            string line = Tags.Replace(raw, "").Trim();
            if (line.Length == 0) continue;
            // A single line that starts with a bullet or prompt marker, or holds a "//" comment,
            // makes the whole reply something other than plain prose.
            if (line[0] == '*' || line[0] == '>' || line.Contains("//"))
            {
                return false;
            }
            any = true;
        }
        return any;
    }

    // The first line of a notice, when a rule of hyphens follows it, is its heading; the rule itself
    // is not drawn. What follows wraps as prose.
    internal static MenuPage Document(Terminal terminal, string printed, string back)
    {
        // Lines are kept trimmed and free of tags; blank ones stay, since they mark paragraph
        // breaks.
        List<string> lines = new();
        foreach (string raw in printed.Split('\n'))
        {
            lines.Add(Tags.Replace(raw, "").Trim());
        }

        MenuPage page = new() { Title = "NOTICE", Plain = true, Dense = true };

        // -1 when every line is blank; the loop below clamps that to zero.
        int start = lines.FindIndex(line => line.Length > 0);
        // The first non-blank line is a heading only when the line after it is three or more
        // hyphens, equals signs or underscores; start then moves past both lines.
        if (start >= 0 && start + 1 < lines.Count && Rule.IsMatch(lines[start + 1]))
        {
            Space(page);
            page.Entries.Add(new MenuEntry { Label = lines[start], Big = true });
            page.Title = "INFO";
            start += 2;
        }

        string paragraph = "";
        // Runs one step past the end and treats that step as a blank line, so the last gathered
        // paragraph is flushed.
        for (int i = Mathf.Max(0, start); i <= lines.Count; i++)
        {
            string line = i < lines.Count ? lines[i] : "";
            // A short key-value line such as "Weather: Rainy" (a capitalised label of 2 to 19
            // characters, a colon, then up to 37 characters) stands alone, flushing any text
            // gathered before it, so such lines are not merged into prose.
            if (Field.IsMatch(line))
            {
                if (paragraph.Length > 0) AddParagraph(page, paragraph);
                AddParagraph(page, line);
                paragraph = "";
            }
            else if (line.Length > 0)
            {
                // Consecutive non-blank lines join with a single space into one paragraph.
                paragraph = paragraph.Length > 0 ? paragraph + " " + line : line;
            }
            else if (paragraph.Length > 0)
            {
                AddParagraph(page, paragraph);
                paragraph = "";
            }
        }

        AddBack(page, terminal, back);
        return page;
    }

    // A file in the mainframe: the creature it is about in largest type, then the old terminal file.
    internal static MenuPage Log(Terminal terminal, TerminalNode node, string printed, string back)
    {
        MenuPage page = Document(terminal, printed, back);
        // Replaces the title Document set, including "INFO".
        page.Title = "LOG";

        if (!string.IsNullOrWhiteSpace(node.creatureName))
        {
            // The three inserts at index 0 go in reverse, so the page reads spacer, name, spacer
            // above the document body.
            page.Entries.Insert(0, new MenuEntry { Label = "", IsHeader = true });
            page.Entries.Insert(0, new MenuEntry { Label = node.creatureName, Big = true });
            page.Entries.Insert(0, new MenuEntry { Label = "", IsHeader = true });
        }
        return page;
    }

    // A reply that asks to "confirm or deny" becomes a question with one button per answer.
    internal static bool AsksToConfirm(string printed)
    {
        // Checks the whole reply at once; the pattern ignores case and needs whole words.
        return ConfirmOrDeny.IsMatch(Tags.Replace(printed, ""));
    }

    internal static MenuPage Question(string printed, IEnumerable<string> answers)
    {
        MenuPage page = new() { Title = "CONFIRM", Plain = true };

        string question = "";
        foreach (string raw in printed.Split('\n'))
        {
            // Leading prompt markers and bullets are stripped, and the "confirm or deny" line
            // itself is dropped, so the remaining lines join into one sentence.
            string line = Tags.Replace(raw, "").Trim().TrimStart('>', '*', ' ');
            if (line.Length == 0 || ConfirmOrDeny.IsMatch(line)) continue;
            question = question.Length > 0 ? question + " " + line : line;
        }

        page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
        foreach (string line in Wrap(question, 44))
        {
            page.Entries.Add(new MenuEntry { Label = line });
        }
        page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });

        foreach (string answer in answers)
        {
            // The button sends the answer as given, while the label shows it in capitals.
            page.Entries.Add(new MenuEntry
            {
                Label = "[ " + answer.ToUpperInvariant() + " ]",
                Command = answer,
            });
        }
        return page;
    }

    // A creature file: the name, the figures the game knows about the creature, then the file itself.
    internal static MenuPage Creature(Terminal terminal, TerminalNode node, string printed, string back)
    {
        // Document has already put the body and back button on the page; the figure rows go above
        // them.
        MenuPage page = Document(terminal, printed, back);
        page.Title = "CREATURE FILE";
        page.HideHeads = true;

        // Two columns, the label and a 24-character value; Figure rows fill the second through
        // their single cell.
        page.Columns.Add(new Column());
        page.Columns.Add(new Column { Chars = 24 });

        List<MenuEntry> rows = new();
        rows.Add(new MenuEntry { Label = "", IsHeader = true });
        rows.Add(new MenuEntry { Label = node.creatureName ?? "", Big = true });

        // Figures appear only when CreatureIndex.Find returns a type; otherwise the page shows
        // just the name between spacers.
        EnemyType type = CreatureIndex.Find(node);
        if (type != null)
        {
            int? health = CreatureIndex.HealthOf(type);
            Figure(rows, "Health", health.HasValue ? health.Value.ToString() : "Cannot be killed");
            Figure(rows, "Power", type.PowerLevel.ToString("0.#"));
            Figure(rows, "Max at once", type.MaxCount.ToString());
            Figure(rows, "Stunnable", type.canBeStunned ? "Yes" : "No");
            // The daytime flag is checked first, so a creature marked both daytime and outside
            // reads "Surface, daytime".
            Figure(rows, "Habitat",
                type.isDaytimeEnemy ? "Surface, daytime" : type.isOutsideEnemy ? "Surface" : "Interior");
        }
        rows.Add(new MenuEntry { Label = "", IsHeader = true });

        // InsertRange at index 0 keeps the rows in the order built, ahead of the document body.
        page.Entries.InsertRange(0, rows);
        return page;
    }

    private static void Figure(List<MenuEntry> into, string label, string value)
    {
        into.Add(new MenuEntry { Label = label, Cells = new[] { value } });
    }

    // A paragraph that opens with a name in capitals and a colon gets that name as a heading; the rest
    // wraps below it, a little narrower.
    private static void AddParagraph(MenuPage page, string paragraph)
    {
        // A spacer is added only after an entry with text, so paragraphs never get two blank lines
        // between them and the first one gets none above it.
        if (page.Entries.Count > 0 && !string.IsNullOrEmpty(page.Entries[page.Entries.Count - 1].Label))
        {
            Space(page);
        }

        // The name must be 3 to 25 capitals or spaces, so "WARNING: Keep out" gives the header
        // "WARNING" with "Keep out" wrapped below at width 40. When nothing follows the colon,
        // only the header is added.
        Match head = Labelled.Match(paragraph);
        if (head.Success)
        {
            page.Entries.Add(new MenuEntry { Label = head.Groups[1].Value.Trim(), IsHeader = true });
            page.Title = "INFO";
            paragraph = head.Groups[2].Value;
        }

        foreach (string line in Wrap(paragraph, head.Success ? 40 : 44))
        {
            page.Entries.Add(new MenuEntry { Label = line });
        }
    }

    /// <summary>The words wrapped to a width, with a setting that makes the screen's own text tiny allowed for.</summary>
    private static IEnumerable<string> Wrap(string text, int width)
    {
        // The width is divided by the text scale, clamped to 0.6 through 1, so a smaller scale
        // fits more characters: 44 at a scale of 0.8 becomes 55.
        float scale = Mathf.Clamp(Settings.TextScale.Value, 0.6f, 1f);
        width = Mathf.RoundToInt(width / scale);

        string line = "";
        foreach (string word in text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
        {
            // A word longer than the width is never split; it gets a line to itself, because the
            // check needs the current line to be non-empty.
            if (line.Length > 0 && line.Length + 1 + word.Length > width)
            {
                yield return line;
                line = word;
            }
            else
            {
                line = line.Length > 0 ? line + " " + word : word;
            }
        }
        if (line.Length > 0)
        {
            yield return line;
        }
    }

    // Underscores become spaces, and a trailing "flow" is dropped from a longer name.
    private static string Tidy(string name)
    {
        // The length check keeps short names whole: "Inflow" has six characters and stays, while
        // "Fastflow" becomes "Fast".
        name = name.Replace('_', ' ').Trim();
        return name.Length > 6 && name.EndsWith("flow", StringComparison.OrdinalIgnoreCase)
            ? name[.. ^4] : name;
    }

    /// <summary>
    /// With a back name the button reads "[ BACK TO name ]". The terminal is captured and
    /// Navigator.Back runs only when the button is clicked.
    /// </summary>
    internal static void AddBack(MenuPage page, Terminal terminal, string back = null)
    {
        Space(page);
        page.Entries.Add(new MenuEntry
        {
            Label = back != null ? "[ BACK TO " + back + " ]" : "[ BACK ]",
            Click = () => Navigator.Back(terminal),
        });
    }

    private static void Fact(MenuPage page, string label, string value)
    {
        page.Entries.Add(new MenuEntry { Label = label, Cells = new[] { value } });
    }

    /// <summary>
    /// An empty header entry serves as a blank line; AddParagraph relies on its empty label to
    /// avoid adding spacers twice.
    /// </summary>
    private static void Space(MenuPage page)
    {
        page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
    }

    // Every green line the "chances" command prints is "* <outcome> // Chance: <n>%". The page makes
    // the white half a number in a column.
    private static readonly Regex Chance = new(
        @"^\s*\*\s*(.+?)\s*//\s*Chance:\s*([0-9.,]+\s*%)", RegexOptions.Compiled);

    /// <summary>
    /// Skips an optional number after "arrival to" and captures the rest of the line, so "arrival
    /// to 12 Name" gives "Name".
    /// </summary>
    private static readonly Regex Arrival = new(
        @"arrival to\s+\d*\s*(.+?)\s*$", RegexOptions.Compiled | RegexOptions.IgnoreCase);

    /// <summary>
    /// Removes anything in angle brackets, which strips rich-text colour and formatting tags.
    /// </summary>
    private static readonly Regex Tags = new(@"<[^>]+>", RegexOptions.Compiled);
    private static readonly Regex Rule = new(@"^[-=_]{3,}$", RegexOptions.Compiled);
    private static readonly Regex Field = new(@"^[A-Z][A-Za-z ]{1,18}:\s+\S.{0,36}$", RegexOptions.Compiled);
    private static readonly Regex ConfirmOrDeny = new(@"\bconfirm\s+or\s+deny\b",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private static readonly Regex Labelled = new(@"^([A-Z][A-Z ]{2,24}):\s*(.*)$", RegexOptions.Compiled);
}
