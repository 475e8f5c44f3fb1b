using System.Collections.Generic;

namespace ClickableTerminal.Api;

/// <summary>
/// For other mods: puts an entry on the terminal's MODS page. Clicking it runs the command as typing it would.
/// </summary>
public static class TerminalMenu
{
    internal static readonly List<MenuEntry> Added = new();

    /// <summary>Adds an entry: the label shown, the command it runs, and a line saying what it does.</summary>
    public static void Add(string label, string command, string description = null)
    {
        Added.RemoveAll(entry => entry.Command == command);
        Added.Add(new MenuEntry { Label = label, Command = command, Description = description });
    }
}
