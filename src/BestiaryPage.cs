/*
 * Builds the bestiary menu page from the terminal's creature files. Files are listed only when
 * scanned, unless ShowAllCreatures is set, and are grouped by author when GroupCreaturesByAuthor
 * is set. Build refills the static Files map from each row to its file. DetailFor and the row
 * clicks read that map later, so it only holds rows from the latest build. Each row gets three
 * display cells and four sort keys. State keeps the chosen sort column across rebuilds, and
 * picking a column rebuilds the page. Clicking a row opens FileWindow, which also clears the
 * file's NEW mark.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ClickableTerminal
{
    // Everything the BESTIARY command lets you tab through, as one page.

    internal static class BestiaryPage
    {
        /// <summary>
        /// Sort column and direction. It lives outside the page because Build makes a fresh page
        /// every time.
        /// </summary>
        private static readonly PageState State = new PageState();
        /// <summary>
        /// Maps each row on the current page to its creature file. It is cleared at the start of
        /// every Build so rows from an older page don't linger.
        /// </summary>
        private static readonly Dictionary<MenuEntry, TerminalNode> Files = new Dictionary<MenuEntry, TerminalNode>();

        // Vain shrouds have no creature type behind them, so they're recognised as vanilla by name.
        private static readonly HashSet<string> VanillaPlants =
            new HashSet<string> { "vain shrouds", "vain shroud" };

        internal static MenuPage Build(Terminal terminal)
        {
            var files = terminal.enemyFiles;
            // With no file list there is no page at all, and callers get null.
            if (files == null) return null;
            var catalog = Catalog.Read(terminal);
            Files.Clear();

            // A null scanned list counts as nothing scanned, so only ShowAllCreatures can make
            // rows appear.
            var scanned = terminal.scannedEnemyIDs ?? new List<int>();
            var rows = new List<KeyValuePair<string, MenuEntry>>();
            var byAuthor = Settings.GroupCreaturesByAuthor.Value;
            var credits = byAuthor ? Origins.EnemyCredits() : null;
            foreach (var file in files)
            {
                if (file == null) continue;
                if (!Settings.ShowAllCreatures.Value && !scanned.Contains(file.creatureFileID)) continue;
                // Files the catalog has no target for are skipped entirely, even when every
                // creature is shown.
                if (!catalog.Creatures.TryGetValue(file.creatureFileID, out var target)) continue;
                // With grouping off, every row falls into one VANILLA group, so the group count
                // below takes the ungrouped path.
                var group = byAuthor ? AuthorOf(file, credits) : "VANILLA";
                rows.Add(new KeyValuePair<string, MenuEntry>(group, Row(terminal, file, target)));
            }

            // The total ignores scanning and counts every file the catalog knows. With 3 of 10
            // scanned, the subtitle reads "3 of 10 creatures scanned".
            var foundOfAll = files.Count(file => file != null && catalog.Creatures.ContainsKey(file.creatureFileID));
            var list = new MenuPage
            {
                Title = "BESTIARY",
                Scale = 0.7f, ScaleMin = 0.6f, ScaleMax = 0.8f,
                Subtitle = $"{scanned.Count(id => catalog.Creatures.ContainsKey(id))} of {foundOfAll} creatures scanned",
                DetailFor = entry => Files.TryGetValue(entry, out var file) ? Detail(file) : null,
                SortBy = column => { State.SortBy(column); Navigator.Rebuild(terminal); }
            };

            // With nothing to list, the page is just this header and gets no columns.
            if (rows.Count == 0)
            {
                list.Entries.Add(new MenuEntry { Label = "No data collected on wildlife. Scans are required.", IsHeader = true });
                return list;
            }

            // Column indexes here match the Keys slots set in Row: 0 name, 1 HP, 2 power, 3
            // habitat.
            list.Columns.Add(new Column { Header = State.HeaderFor("NAME", 0) });
            list.Columns.Add(new Column { Header = State.HeaderFor("HP", 1), Chars = 5 });
            list.Columns.Add(new Column { Header = State.HeaderFor("POWER", 2), Chars = 7 });
            list.Columns.Add(new Column { Header = State.HeaderFor("HABITAT", 3), Chars = 10 });

            // VANILLA comes first and OTHER last, with every other author between them in
            // alphabetical order, ignoring case.
            var groups = rows
                .GroupBy(row => row.Key)
                .OrderBy(group => group.Key == "VANILLA" ? 0 : group.Key == "OTHER" ? 2 : 1)
                .ThenBy(group => group.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // A single group needs no headings, so the rows are sorted as one list.
            if (groups.Count < 2)
            {
                list.Entries.AddRange(State.Sorted(rows.Select(row => row.Value).ToList()));
                return list;
            }

            foreach (var group in groups)
            {
                // A blank header separates groups, but none goes before the first.
                if (list.Entries.Count > 0) list.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
                list.Entries.Add(new MenuEntry { Label = group.Key, IsHeader = true });
                // Sorting happens inside each group, so the groups keep their order whichever
                // column is chosen.
                list.Entries.AddRange(State.Sorted(group.Select(row => row.Value).ToList()));
            }
            return list;
        }

        /// <summary>
        /// The panel for the selected row: the file's picture, its name, an excerpt of its text,
        /// and the figures below as facts.
        /// </summary>
        private static Detail Detail(TerminalNode file)
        {
            var detail = new Detail
            {
                Texture = file.displayTexture,
                Title = file.creatureName,
                Text = Catalog.Excerpt(file.displayText, 2, 170),
                Foot = "SELECT: OPEN FILE"
            };
            foreach (var figure in Figures(file))
                detail.Facts.Add(new Fact { Label = figure.Key, Value = figure.Value });
            return detail;
        }

        // The same numbers as the detail panel, as plain lines for the file's window.
        private static List<KeyValuePair<string, string>> Figures(TerminalNode file)
        {
            // Danger is read from the file's text and can appear even when no creature type is
            // found. The rest all need one.
            var figures = new List<KeyValuePair<string, string>>();

            var enemy = CreatureIndex.Find(file);
            var danger = Catalog.Field(file.displayText, "danger level");
            if (danger != null) figures.Add(new KeyValuePair<string, string>("Danger", danger));
            if (enemy != null)
            {
                var hp = CreatureIndex.HealthOf(enemy);
                // A null health means the creature can't be killed.
                figures.Add(new KeyValuePair<string, string>("Health", hp?.ToString() ?? "Can't be killed"));
                figures.Add(new KeyValuePair<string, string>("Power", enemy.PowerLevel.ToString("0.#")));
                figures.Add(new KeyValuePair<string, string>("Max at once", enemy.MaxCount.ToString()));
                figures.Add(new KeyValuePair<string, string>("Stunnable", enemy.canBeStunned ? "Yes" : "No"));
                figures.Add(new KeyValuePair<string, string>("Habitat",
                    enemy.isDaytimeEnemy ? "Daytime" : enemy.isOutsideEnemy ? "Surface" : "Interior"));
            }
            return figures;
        }

        private static void FileWindow(Terminal terminal, TerminalNode file)
        {
            // The facts run down a strip beside the file's text.
            var facts = new System.Text.StringBuilder();
            // Each fact is a dimmed uppercase label with its value tabbed to 55% of the width, one
            // per line, and Danger is left out.
            foreach (var figure in Figures(file).Where(figure => figure.Key != "Danger"))
                facts.Append("<alpha=#99>").Append(figure.Key.ToUpperInvariant()).Append("<alpha=#FF><pos=55%>")
                     .Append(figure.Value).Append('\n');

            // A file with a video uses MoonPicture's picture for it instead of the still texture.
            // If that gives nothing, the window is told there is no picture.
            Texture picture = file.displayVideo != null ? MoonPicture.For(file.displayVideo) : file.displayTexture;
            Window.Show(new Window
            {
                Title = (file.creatureName ?? "").ToUpperInvariant(),
                Texture = picture,
                NoPicture = picture == null,
                Side = facts.ToString().TrimEnd(),
                Text = Window.Tidy(Commands.PageText(terminal, file), file.creatureName)
            });
            // Opening a file marks it as seen, which drops its NEW tag. The page is rebuilt only
            // when something was actually removed.
            if (terminal.newlyScannedEnemyIDs != null && terminal.newlyScannedEnemyIDs.Remove(file.creatureFileID))
                Navigator.Rebuild(terminal);
        }

        // Where a creature comes from.
        private static string AuthorOf(TerminalNode file, Dictionary<EnemyType, string> credits)
        {
            // Apart from the vain shroud names, a missing creature type is passed to
            // Origins.OfEnemy as null.
            var enemy = CreatureIndex.Find(file);
            if (enemy == null && VanillaPlants.Contains(Commands.Normalize(file.creatureName ?? "")))
                return "VANILLA";
            return Origins.OfEnemy(enemy, credits);
        }

        private static MenuEntry Row(Terminal terminal, TerminalNode file, Target target)
        {
            var name = file.creatureName ?? "";
            // NEW shows while the file is in the game's newly-scanned list, which lasts until
            // FileWindow opens it.
            var isNew = terminal.newlyScannedEnemyIDs != null && terminal.newlyScannedEnemyIDs.Contains(file.creatureFileID);
            var enemy = CreatureIndex.Find(file);

            // Rows without a creature type show blank cells, and their MaxValue keys sort them
            // after every other row on HP and power.
            var row = new MenuEntry
            {
                Label = name,
                Sub = isNew ? "NEW" : null,
                Command = target.Command,
                Click = () => FileWindow(terminal, file),
                Cells = new[] { "", "", "" },
                Keys = new IComparable[] { name, int.MaxValue, float.MaxValue, "" }
            };
            // Registered here so DetailFor can find this row's file.
            Files[row] = file;
            if (enemy != null)
            {
                var hp = CreatureIndex.HealthOf(enemy);
                var habitat = enemy.isDaytimeEnemy ? "Daytime" : enemy.isOutsideEnemy ? "Surface" : "Interior";
                row.Cells = new[] { hp?.ToString() ?? "-", enemy.PowerLevel.ToString("0.#"), habitat };
                // Creatures that can't be killed sort on int.MaxValue - 1. That puts them after
                // every creature with health, but before rows with no creature type.
                row.Keys = new IComparable[] { name, hp ?? int.MaxValue - 1, enemy.PowerLevel, habitat };
            }
            return row;
        }
    }
}
