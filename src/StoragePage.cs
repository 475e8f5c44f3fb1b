/*
 * Builds a two-column storage menu from the ship's unlockables that are stored and have a catalog
 * command. Those always in stock with a nonzero type go in the left column, and the rest go in the
 * right. Each row pairs the nth entry of both lists, and the right cell gets its own click that
 * submits its command.
 */
using System;
using System.Collections.Generic;

namespace ClickableTerminal;

internal static class StoragePage
{
    internal static MenuPage? Build(Terminal terminal)
    {
        var unlockables = StartOfRound.Instance != null && StartOfRound.Instance.unlockablesList != null
            ? StartOfRound.Instance.unlockablesList.unlockables : null!;

        // Returns null when the round or its unlockable list isn't available, so callers must
        // handle having no page.
        if (unlockables == null)
            return null;

        var catalog = Catalog.Read(terminal);
        var items = new List<KeyValuePair<string, string>>();   // always in stock
        var keepsakes = new List<KeyValuePair<string, string>>();

        for (int i = 0; i < unlockables.Count; i++)
        {
            var unlockable = unlockables[i];
            // The catalog is keyed by list index, so i must match the unlockable's position.
            // Entries with no catalog command are skipped.
            if (unlockable == null || !unlockable.inStorage || !catalog.Unlockables.TryGetValue(i, out var target))
                continue;

            var pair = new KeyValuePair<string, string>(unlockable.unlockableName, target.Command);
            (unlockable.alwaysInStock && unlockable.unlockableType != 0 ? items : keepsakes).Add(pair);
        }

        int count = items.Count + keepsakes.Count;

        var page = new MenuPage
        {
            Title = "STORAGE",
            Scale = 0.9f,
            ScaleMin = 0.8f,
            ScaleMax = 1f,
            Subtitle = count == 1 ? "1 thing put away" : count + " things put away",
            Hint = count > 0 ? "Click to take it out" : null,
        };

        if (count == 0)
        {
            page.Summary = "Nothing is stored.";
            return page;
        }

        page.Columns.Add(new Column { Header = "SHIP UPGRADES" });
        page.Columns.Add(new Column { Header = "DECORATIONS", Share = 0.5f });

        // For example, 3 upgrades and 1 decoration give 3 rows. Rows 2 and 3 get an empty right
        // cell with a null click.
        int rows = Math.Max(items.Count, keepsakes.Count);
        for (int i = 0; i < rows; i++)
        {
            // A default pair has a null Key and Value, so the label falls back to "" and Command
            // stays null.
            var left = i < items.Count ? items[i] : default;
            var right = i < keepsakes.Count ? keepsakes[i] : default;

            string? rightCommand = right.Value;
            page.Entries.Add(new MenuEntry
            {
                Label = left.Key ?? "",
                Command = left.Value,
                Cells = new[] { right.Key ?? "" },
                CellClicks = new Action?[] { rightCommand != null ? (() => Commands.Submit(terminal, rightCommand)) : null },
            });
        }

        return page;
    }
}
