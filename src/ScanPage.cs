/*
 * Lists scrap found in the scene as sortable rows of name, hands and value. In orbit it takes all
 * scrap; on a moon it skips anything in the ship room or elevator. The sort order lives in a
 * static PageState, so it survives the rebuild each header click triggers. The side panel is built
 * lazily from the total and the rows gathered in the same pass.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ClickableTerminal;

// Every piece of scrap with its value and how many hands it takes: in orbit everything in the ship,
// on a moon everything still outside it. The panel beside the list totals it up.
internal static class ScanPage
{
    /// <summary>
    /// Static, so the chosen sort outlives each page; by default it sorts by value, highest first.
    /// </summary>
    private static readonly PageState State = new() { SortColumn = 2, Descending = true };

    internal static MenuPage Build(Terminal terminal)
    {
        StartOfRound round = StartOfRound.Instance;
        if (round == null) return null;

        bool inShip = round.inShipPhase;
        List<MenuEntry> rows = new();
        int total = 0;

        // Searches the whole scene on every build, so the page always reflects where the scrap is
        // at that moment.
        foreach (GrabbableObject obj in Object.FindObjectsOfType<GrabbableObject>())
        {
            if (obj == null || obj.itemProperties == null || !obj.itemProperties.isScrap) continue;
            // On a moon, scrap already in the ship room or elevator is left out.
            if (!inShip && (obj.isInShipRoom || obj.isInElevator)) continue;

            string name = obj.itemProperties.itemName ?? "";
            int hands = obj.itemProperties.twoHanded ? 2 : 1;
            // The total counts every row, whatever the sort order.
            total += obj.scrapValue;

            rows.Add(new MenuEntry
            {
                Label = name,
                Picture = obj.itemProperties.itemIcon,
                Icons = hands,
                Cells = new[] { "", "$" + obj.scrapValue },
                // What each column sorts by.
                Keys = new System.IComparable[] { name, hands, obj.scrapValue },
            });
        }

        MenuPage page = new()
        {
            Title = "SCAN",
            Scale = 0.85f,
            ScaleMin = 0.7f,
            ScaleMax = 1f,
            IconColumn = 1,
            SortBy = column => { State.SortBy(column); Navigator.Rebuild(terminal); },
        };

        // With nothing found the page gets no columns, only the summary.
        if (rows.Count == 0)
        {
            page.Summary = inShip
                ? "There is nothing in the ship."
                : "There is nothing left outside the ship.";
            return page;
        }

        page.Columns.Add(new Column { Header = State.HeaderFor("NAME", 0) });
        page.Columns.Add(new Column { Header = State.HeaderFor("HANDS", 1), Chars = 7 });
        page.Columns.Add(new Column { Header = State.HeaderFor("VALUE", 2), Chars = 8, AlignRight = true });

        page.Subtitle = inShip ? "Everything in the ship" : "Everything still outside the ship";

        // Safe to take First because rows is non-empty here; the sort is stable, so on a tie the
        // first object found wins.
        MenuEntry best = rows.OrderByDescending(row => (int)row.Keys[2]).First();

        // Built only when the panel is asked for, from the total and rows captured by this build;
        // the average rounds to a whole dollar, so $250 over 3 objects shows $83.
        page.Extra = () => new Detail
        {
            Title = "TOTAL",
            Facts =
            {
                new Fact { Label = "Value", Value = "$" + total },
                new Fact { Label = "Objects", Value = rows.Count.ToString() },
                new Fact { Label = "Average", Value = "$" + Mathf.RoundToInt((float)total / rows.Count) },
                new Fact { Label = "Most valuable", Value = best.Label + " " + best.Cells[1] },
            },
        };

        page.Entries.AddRange(State.Sorted(rows));
        return page;
    }
}
