using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ClickableTerminal;

// LethalRPG's own screens: its lists paged into a window, with a button per upgrade
// that buys one level.
internal static class LethalRpgPages
{
    internal const string Guid = "cucumis.lethalrpg";

    // A list row: its name, two spaces or more, then its level and the level cap.
    internal static readonly Regex Upgrade =
        new Regex(@"^\*\s+(.+?)\s{2,}Lv\s*(\d+)\s*/\s*(\d+)", RegexOptions.Compiled);

    private static readonly Regex Tags = new Regex("<[^>]+>", RegexOptions.Compiled);
    private static readonly string[] Footer = { "Pages:", "Buy:", "More:", "Skill menu:" };

    // The lists, each reached by its own word.
    private static readonly (string Label, string Command)[] Lists =
    {
        ("BODY", "rpg"),
        ("TOOLS", "rpg tools"),
        ("UNIQUE", "rpg unique"),
        ("ULTIMATE", "rpg ult")
    };

    internal static MenuPage Menu()
    {
        Terminal terminal = Object.FindObjectOfType<Terminal>();
        MenuPage page = Navigator.MenuLook(terminal, new MenuPage { Title = "LETHAL RPG" });
        page.Entries.Add(new MenuEntry
        {
            Label = "BODY UPGRADES",
            Description = "Stamina, strength, jump and the rest of the body.",
            Click = () => List(terminal, "rpg")
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "TOOL UPGRADES",
            Description = "Upgrades for the tools you carry.",
            Click = () => List(terminal, "rpg tools")
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "UNIQUE UPGRADES",
            Description = "One-of-a-kind upgrades.",
            Click = () => List(terminal, "rpg unique")
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "ULTIMATES",
            Description = "The big ones, for the most XP.",
            Click = () => List(terminal, "rpg ult")
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "MY STATS",
            Command = "rpg stats",
            Description = "Your level, XP and what you have bought."
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "CREW",
            Command = "rpg crew",
            Description = "How the rest of the crew is built."
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "BUILD",
            Command = "rpg build",
            Description = "Your build, to save and buy back later."
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "INFO",
            Command = "rpg info",
            Description = "How the mod works."
        });
        page.Entries.Add(new MenuEntry
        {
            Label = "REFUND",
            Description = "Take back every upgrade and get the points to spend again.",
            Click = () => Refund(terminal)
        });
        return Answers.InWindows(terminal, page);
    }

    // The list in a window, without its footer lines, with buttons for the other lists
    // and one per upgrade to buy a level.
    private static void List(Terminal terminal, string command, string note = null)
    {
        string answer = Commands.Ask(terminal, [command]);
        // Tags and carriage returns go before splitting, since the row pattern is anchored at "*"
        // and a leading tag or a trailing "\r" would stop a row from matching.
        string body = Tags.Replace(answer, "").Replace("\r", "");
        string[] rows = body.Split('\n');
        string kept = string.Join("\n", rows.Where(line
            => !Footer.Any(start => line.TrimStart().StartsWith(start))));
        Window window = new()
        {
            Title = "LETHAL RPG",
            Text = (note != null ? "<alpha=#99>" + note + "<alpha=#FF>\n\n" : "") + Window.Tidy(kept)
        };
        List<ToolButton> sorts = window.Group("LISTS");
        // A button shows as active only when its command is exactly the string this list was
        // opened with, so these commands must match the ones Menu passes.
        foreach ((string label, string target) in Lists)
            sorts.Add(new ToolButton
            {
                Label = label,
                Active = target == command,
                Click = () => List(terminal, target)
            });
        List<ToolButton> buy = window.Group("BUY A LEVEL");
        foreach (string line in rows)
        {
            // One level at a time; a row at its level cap gets its button switched off.
            Match match = Upgrade.Match(line.Trim());
            if (!match.Success) continue;
            // For "* Sprint Speed   Lv 2 / 5" the name is "Sprint Speed", the level 2 and the cap
            // 5. Single spaces stay inside the name because the gap must be two or more.
            string name = match.Groups[1].Value.Trim();
            // The digits are compared as text, so "05" and "5" do not count as maxed.
            bool maxed = match.Groups[2].Value == match.Groups[3].Value;
            buy.Add(new ToolButton
            {
                Label = name,
                Off = maxed,
                Click = () =>
                {
                    // The buy command uses the row's name in lower case.
                    string result = Window.Tidy(Commands.Ask(terminal, ["rpg buy " + name.ToLowerInvariant()]));

                    // An empty buy result gives no note, so no dimmed header appears.
                    List(terminal, command, result.Length > 0 ? result : null);
                    // Read the list again once the buy's later output has arrived.
                    terminal.StartCoroutine(ReadAgain(terminal, command));
                }
            });
        }
        // A list with no matching rows shows no BUY group.
        if (buy.Count == 0) window.Groups.RemoveAll(group => ReferenceEquals(group.Value, buy));
        Window.Show(window);
    }

    // Shortly after, on unscaled time, the list is read again if its window is still open.
    private static IEnumerator ReadAgain(Terminal terminal, string command)
    {
        yield return new WaitForSecondsRealtime(0.8f);
        // Only the title is checked, so any open LETHAL RPG window is replaced with this command's
        // list.
        if (Window.Open?.Title == "LETHAL RPG") List(terminal, command);
    }

    private static void Refund(Terminal terminal)
    {
        // The bare word shows what a refund gives back; the confirmation is a second word.
        Window window = new()
        {
            Title = "REFUND",
            Text = Window.Tidy(Commands.Ask(terminal, ["rpg refund"]))
        };
        window.Buttons.Add(new ToolButton
        {
            Label = "REFUND",
            Click = () => Answers.Run(terminal, "REFUND", "rpg refund confirm")
        });
        window.Buttons.Add(new ToolButton { Label = "CANCEL", Click = Window.Close });
        Window.Show(window);
    }
}
