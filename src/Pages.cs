using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ClickableTerminal;

/// <summary>One selectable row: a main menu tile, an entry of the secondary list beside it, or an item in a rail.</summary>
internal class MenuEntry
{
    internal int Id = -1;              // -1 where the row has none.
    internal Marker Marker;            // The symbol shown with the label.
    internal string Label;
    internal string Description;
    internal string Command;           // What the word types. If this is all there is, activating it types it.
    internal string Prefill;           // Goes on the box and waits.
    internal Func<MenuPage> Open;      // Builds the page this row leads to. Null where the row does something instead.
    internal Func<string> LiveLabel;   // The label, re-read while the screen is open.
    internal Func<string[]> LiveCells; // One row of a table, re-read the same way.
    internal Action Click;             // Primary activate. Runs instead of Command/Prefill where the row has nothing to type.
    internal Action AltClick;          // Secondary activate.
    internal bool IsHeader;            // A heading for the column under it, not a command.
    internal bool Dim;                 // Shown, but cannot be chosen.
    internal bool Flat;                // Just writing, with no button to it.
    internal bool Big;                 // Drawn larger than the words around it.
    internal string[] Cells;           // Set where the page is a table: one string per column.
    internal IComparable[] Keys;       // What each column sorts by, when it is not what the column shows.
    internal Action[] CellClicks;      // What each cell does when touched. A cell without one is clicked with the row.
    internal int Icons;
    internal Sprite Picture;           // A small picture beside the words.
    internal string Sub;               // A second line under the label.
    internal bool Active;              // A toggle, drawn lit when it is on.
}

/// <summary>What the right-hand pane of a menu page holds for the row that is open.</summary>
internal class Detail
{
    internal readonly List<Fact> Facts = new List<Fact>();
    internal readonly List<ToolButton> Buttons = new List<ToolButton>();
    internal readonly List<KeyValuePair<string, List<ToolButton>>> Groups = new List<KeyValuePair<string, List<ToolButton>>>();

    /// <summary>
    /// The list returned is the one stored, so buttons added to it later show in the group. Groups
    /// keep the order they were asked for in.
    /// </summary>
    internal List<ToolButton> Group(string title)
    {
        List<ToolButton> buttons = new List<ToolButton>();
        Groups.Add(new KeyValuePair<string, List<ToolButton>>(title, buttons));
        return buttons;
    }

    internal Sprite Picture;
    internal Texture Texture;
    internal string Missing;    // Why there is no picture, where there is none.
    internal string Title;      // Replaces the page's name for as long as this row is open, where the page is one panel for several rows.
    internal string Text;        // The description for the opened row.
    internal string Foot;
}

/// <summary>
/// A panel over the terminal that shows one of its pages: the help screen, the store
/// catalogue.
/// </summary>
internal class Window
{
    internal string Title;
    internal Texture Texture;
    internal string Side;            // Shown beside the text.
    internal bool NoPicture;        // Said to have none, rather than having one not drawn.
    internal Action<string> Send;
    internal string Text;
    internal int Longest = 30;      // Used to scale the text.
    internal bool GroupsInLine;      // Lay the groups side by side instead of one under the other.

    internal List<ToolButton> Group(string title)
    {
        List<ToolButton> buttons = new List<ToolButton>();
        Groups.Add(new KeyValuePair<string, List<ToolButton>>(title, buttons));
        return buttons;
    }

    /// <summary>The window that is open, or null.</summary>
    internal static Window Open { get; private set; }

    internal static void Show(Window window) { Open = window; }
    internal static void Close()
    {
        // Open is cleared before Closing runs, so a Closing that shows another window leaves that
        // window open.
        Window closing = Open;
        Open = null;
        closing?.Closing?.Invoke();
    }

    /// <summary>Drop it without running its Closing.</summary>
    internal static void Drop() { Open = null; }
    internal Action Closing;         // Runs when the window is closed.
    internal readonly List<KeyValuePair<string, List<ToolButton>>> Groups = new List<KeyValuePair<string, List<ToolButton>>>();
    internal readonly List<ToolButton> Buttons = new List<ToolButton>();
    internal readonly List<ToolButton> RightButtons = new List<ToolButton>();
    internal bool App;

    /// <summary>
    /// Shows the terminal's own page for a node in a window, its text tidied.
    /// </summary>
    internal static void ShowPage(Terminal terminal, string title, TerminalNode node)
    {
        // A null node opens nothing and leaves any open window as it is.
        if (node != null) Show(new Window { Title = title, Text = Tidy(Commands.PageText(terminal, node), title) });
    }

    /// <summary>
    /// A page's text for the window: rule lines are dropped, and so are the page's own heading
    /// and the blank lines before the first line kept. A label in capitals with a colon at the
    /// start of a line is brightened, and runs of blank lines are cut down to one.
    /// </summary>
    internal static string Tidy(string text, string title = null)
    {
        List<string> kept = new List<string>();
        string heading = Commands.Normalize(title ?? "");
        foreach (string raw in (text ?? "").Replace("\r", "").Split('\n'))
        {
            // A line of three or more dashes, equals signs or underscores, with only spaces around
            // them, is a rule.
            if (Rule.IsMatch(raw)) continue;
            // The heading's own name leads the terminal's own page, and is not written a
            // second time under the panel's.
            if (kept.Count == 0 && heading.Length > 0 && raw.Trim().Length > 0 &&
                Commands.Normalize(raw).EndsWith(heading)) continue;
            // Blank lines before the first kept line are dropped.
            if (kept.Count == 0 && raw.Trim().Length == 0) continue;
            // Lines are trimmed, so indentation is lost. "WEATHER: Rainy" becomes
            // "<alpha=#FF>WEATHER:<alpha=#BB> Rainy". A label in lower case, or longer than 25
            // characters, is left as it is.
            kept.Add(Label.Replace(raw.Trim(), "<alpha=#FF>$1:<alpha=#BB>"));
        }
        // Three or more line breaks become two, leaving at most one blank line between lines.
        return "<alpha=#BB>" + Spaces.Replace(string.Join("\n", kept), "\n\n").Trim();
    }

    private static readonly System.Text.RegularExpressions.Regex Rule = new System.Text.RegularExpressions.Regex(@"^\s*[-=_]{3,}\s*$");
    private static readonly System.Text.RegularExpressions.Regex Label = new System.Text.RegularExpressions.Regex(@"^([A-Z][A-Z '\-]{2,24}):");
    private static readonly System.Text.RegularExpressions.Regex Spaces = new System.Text.RegularExpressions.Regex(@"\n{3,}");
}

/// <summary>A heading with what is under it.</summary>
internal class Fact
{
    internal string Label;
    internal string Value;
}

/// <summary>One column of a table page.</summary>
internal class Column
{
    internal string Header;
    internal int Chars;
    internal int MaxChars;   // What the cells fill at the most.
    internal bool AlignRight;
    internal float Share; // How much of the row the column is worth, where its width depends on the rest.
}

/// <summary>A button on a page's toolbar or in one of its groups.</summary>
internal class ToolButton
{
    internal string Label;
    internal bool Active;
    internal bool Off;      // Drawn dim, but still clickable.
    internal bool Primary;
    internal bool Narrow;
    internal bool Bare;     // No frame at all, just the word.
    internal int Row;       // Which row it sits in, 0 being the top one.
    internal Action Click;
}

/// <summary>
/// A menu page: title, hint, the entries, and what the open one shows.
/// </summary>
internal class MenuPage
{
    internal string Title;
    internal string Hint;
    internal string Subtitle;
    internal List<MenuEntry> Entries = new List<MenuEntry>();
    internal List<MenuEntry> Sidebar;
    internal List<Column> Columns = new List<Column>();

    /// <summary>The picture with it, where one is to be given. Null where there is none.</summary>
    internal Camera Camera;
    internal Texture Picture;
    internal bool LivePanels;    // These entries' LiveCells are re-read while the page is open.

    /// <summary>Where the activated rows' words go.</summary>
    internal Action<string> Send;

    internal bool SelectRows;
    internal MenuEntry Pick;

    /// <summary>The page's scale, kept between ScaleMin and ScaleMax.</summary>
    internal float Scale;
    internal float ScaleMin = 0.6f;
    internal float ScaleMax = 1f;

    /// <summary>
    /// Returns the page so it can be set while it is built.
    /// </summary>
    internal MenuPage Sized(float scale, float min, float max)
    {
        Scale = scale;
        ScaleMin = min;
        ScaleMax = max;
        return this;
    }

    /// <summary>Rows kept together at the top of the page.</summary>
    internal List<MenuEntry> Pinned = new List<MenuEntry>();

    internal float PictureAspect = 4f / 3f;

    /// <summary>Whether any entry has a description.</summary>
    internal bool HasDescriptions => Entries.Any(entry => !string.IsNullOrEmpty(entry.Description));

    internal bool Plain;

    internal bool Dialog;

    internal int IconColumn = -1;

    /// <summary>Buttons along the page's foot, left to right.</summary>
    internal readonly List<ToolButton> Corners = new List<ToolButton>();

    internal string Summary;
    internal Func<Detail> Extra;
    internal Func<MenuEntry, Detail> DetailFor;

    internal bool HideHeads;
    internal bool Dense;       // Rows set close together, for a page that has many of them.

    internal System.Action<int> SortBy;
    internal List<ToolButton> Tools = new List<ToolButton>();
}

/// <summary>
/// A page's own memory of itself: which column it is sorted by and in which direction,
/// and which toggles are on. The menu is rebuilt after every command, so anything left
/// out of here is lost on the next one.
/// </summary>
internal class PageState
{
    internal int SortColumn = -1;
    internal bool Descending;

    internal void SortBy(int column)
    {
        // Clicking the same column cycles ascending, descending, then unsorted. Clicking another
        // column starts it ascending. Column 2 clicked three times goes up, down, then back to no
        // sort.
        if (SortColumn != column) { SortColumn = column; Descending = false; }
        else if (!Descending) Descending = true;
        else { SortColumn = -1; Descending = false; }
    }

    private readonly HashSet<string> flags = new HashSet<string>();
    internal bool Has(string flag) => flags.Contains(flag);
    /// <summary>
    /// Remove gives false when the flag is absent, so one call turns a flag on or off.
    /// </summary>
    internal void Toggle(string flag) { if (!flags.Remove(flag)) flags.Add(flag); }

    /// <summary>The flags that start with prefix, without it.</summary>
    internal IEnumerable<string> FlagsWith(string prefix)
    {
        // With prefix "hide:", the flag "hide:moon" comes back as "moon".
        return flags.Where(flag => flag.StartsWith(prefix)).Select(flag => flag.Substring(prefix.Length));
    }

    internal void ClearFlags(string prefix)
    {
        flags.RemoveWhere(flag => flag.StartsWith(prefix));
    }

    internal string HeaderFor(string header, int column)
    {
        if (SortColumn != column) return header;
        // Marks the sorted column: " ^" when ascending, " v" when descending.
        return header + (Descending ? " v" : " ^");
    }

    internal ToolButton ToolFor(string label, string flag, System.Action changed)
    {
        // The label and Active are fixed when the button is made. changed runs after the toggle so
        // the caller can rebuild.
        return new ToolButton { Label = (Has(flag) ? "[x] " : "[ ] ") + label, Active = Has(flag),
            Click = () => { Toggle(flag); changed(); } };
    }

    internal List<MenuEntry> Sorted(List<MenuEntry> rows)
    {
        // Unsorted gives back the same list; sorted gives a new one.
        if (SortColumn < 0) return rows;
        Func<MenuEntry, IComparable> key = row =>
            row.Keys != null && SortColumn < row.Keys.Length ? row.Keys[SortColumn] : null;
        return (Descending ? rows.OrderByDescending(key) : rows.OrderBy(key)).ToList();
    }
}

/// <summary>One screen the player is on, with how to get back from it.</summary>
internal class View
{
    internal TerminalNode Node;
    internal bool IsHome;
    internal MenuPage Page;
    internal Func<MenuPage> Builder;  // Builds the page again.
    internal string Leave;            // Where leaving this view goes.
    internal bool Question;
    internal bool Virtual;
    internal bool Generic;
    internal TerminalNode ContinueTo;
    internal string ReturnLabel;

    /// <summary>
    /// A node to continue to wins over the return label.
    /// </summary>
    internal string ButtonLabel => ContinueTo != null ? "[ CONTINUE ]" : ReturnLabel;
}
