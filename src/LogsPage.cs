using System.Linq;

namespace ClickableTerminal;

// LOGS: the log entries the crew has found (the game's "sigurd"), each opening its log with the command the game
// takes for it.
internal static class LogsPage
{
    internal static MenuPage Build(Terminal terminal)
    {
        if (terminal.logEntryFiles == null || terminal.unlockedStoryLogs == null) return null;
        Catalog catalog = Catalog.Read(terminal);
        MenuPage page = new() { Title = "LOGS", Hint = "Click to read it" };
        // Duplicate ids in the unlocked list would make duplicate rows, so they are dropped. Rows
        // are listed in id order.
        foreach (int id in terminal.unlockedStoryLogs.Distinct().OrderBy(id => id))
        {
            // An id past the file list, with no file, or with no command in the catalog is skipped
            // rather than shown without a command.
            if (id < 0 || id >= terminal.logEntryFiles.Count || terminal.logEntryFiles[id] == null
                || !catalog.Logs.TryGetValue(id, out Target target)) continue;
            page.Entries.Add(new MenuEntry { Label = terminal.logEntryFiles[id].creatureName, Command = target.Command });
        }
        // Reads "1 log found" for one entry and "3 logs found" for three.
        page.Subtitle = page.Entries.Count == 1 ? "1 log found" : page.Entries.Count + " logs found";
        if (page.Entries.Count == 0) page.Summary = "No logs have been found yet.";
        return page;
    }
}
