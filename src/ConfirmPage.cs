/*
 * Turns a node waiting on CONFIRM and DENY into a dialog page, or returns null when it can't. When
 * the confirm option leads to a reroute to a moon in the level list, Route builds a moon page.
 * Otherwise Build shows an item with an amount stepper, a vehicle, or a ship unlockable, followed
 * by the total and the credits left. Both pages end with CONFIRM and DENY entries whose commands
 * are the option words themselves.
 */
using System;
using UnityEngine;

namespace ClickableTerminal
{
    // The confirmation screen for orders and routes.

    internal static class ConfirmPage
    {
        // Built from the options the game is waiting on; null when it isn't a CONFIRM/DENY question.
        internal static MenuPage Build(Terminal terminal, TerminalNode node)
        {
            // The words come from the node's own options. Confirm's result is kept so a reroute
            // can be spotted.
            string confirm = null, deny = null;
            TerminalNode queued = null;
            if (node.terminalOptions != null)
                foreach (var option in node.terminalOptions)
                {
                    if (option == null || option.noun == null) continue;
                    if (option.noun.word == "confirm") { confirm = option.noun.word; queued = option.result; }
                    else if (option.noun.word == "deny") deny = option.noun.word;
                }
            // Both options must be present. A node with only one isn't treated as this question.
            if (confirm == null || deny == null) return null;
            var round = StartOfRound.Instance;
            // When there is no confirm result this is -1, which fails the range check.
            var queuedMoon = queued != null ? queued.buyRerouteToMoon : -1;
            if (round != null && round.levels != null && queuedMoon >= 0 && queuedMoon < round.levels.Length
                && round.levels[queuedMoon] != null)
                return Route(terminal, round.levels[queuedMoon], confirm, deny);

            var page = new MenuPage { Title = "CONFIRM", HideHeads = true, Dialog = true };
            page.Columns.Add(new Column());
            page.Columns.Add(new Column { Chars = 6 });
            page.Columns.Add(new Column { Chars = 5 });
            // Label first, then three cells. The stepper uses them for less, amount and more, and
            // Line puts its value in the last, right-aligned one.
            page.Columns.Add(new Column { Chars = 8, AlignRight = true });

            var cost = terminal.totalCostOfItems;
            var purchases = round != null && round.unlockablesList != null ? round.unlockablesList.unlockables : null;
            var vehicles = terminal.buyableVehicles;

            if (AmountStepper.AppliesTo(terminal, node))
            {
                // Max keeps a zero amount from dividing by zero. The per-item price uses integer
                // division, so a total of 100 for 3 shows $33.
                var current = Mathf.Max(1, terminal.playerDefinedAmount);
                // A negative item index is shown as the survival kit.
                var name = node.buyItemIndex >= 0 ? terminal.buyableItemsList[node.buyItemIndex].itemName : "Survival kit";
                Bar(page, "You have requested to order:");
                Line(page, name, "$" + (cost / current));
                page.Entries.Add(new MenuEntry
                {
                    Label = "Amount",
                    Cells = new[] { AmountStepper.CanSet(terminal, node, current - 1) ? AmountStepper.Less : "", current.ToString(),
                                    AmountStepper.CanSet(terminal, node, current + 1) ? AmountStepper.More : "" },
                    CellClicks = new Action[] { () => AmountStepper.Change(terminal, -1), null, () => AmountStepper.Change(terminal, 1) }
                });
            }
            else if (vehicles != null && node.buyVehicleIndex >= 0 && node.buyVehicleIndex < vehicles.Length)
            {
                Bar(page, "You have requested to order:");
                Line(page, vehicles[node.buyVehicleIndex].vehicleDisplayName, "$" + cost);
                // With a warranty the vehicle costs nothing, and the total and credits left below
                // use 0.
                if (terminal.hasWarrantyTicket) { cost = 0; Line(page, "Covered by your warranty", ""); }
            }
            else if (purchases != null && node.shipUnlockableID >= 0 && node.shipUnlockableID < purchases.Count)
            {
                Bar(page, "You have requested to order:");
                Line(page, purchases[node.shipUnlockableID].unlockableName, "$" + cost);
            }
            else
            { return null; }

            Space(page);
            Line(page, "Total", "$" + cost);
            // Never shown below 0, even when the total is more than the credits.
            Line(page, "Credits left after", "$" + Mathf.Max(0, terminal.groupCredits - cost));
            Space(page);
            page.Entries.Add(new MenuEntry { Label = "[ CONFIRM ]", Command = confirm });
            page.Entries.Add(new MenuEntry { Label = "[ DENY ]", Command = deny });
            return page;
        }

        // Routing has its own screen: the destination is the picture, and what it
        // costs and what's left is the actual decision.
        private static MenuPage Route(Terminal terminal, SelectableLevel level, string confirm, string deny)
        {
            var cost = terminal.totalCostOfItems;
            var page = new MenuPage
            {
                Title = "ROUTE", HideHeads = true, Plain = true, Dialog = true,
                Extra = () => new Detail { Texture = MoonPicture.For(level), Title = MoonsPage.NameOf(level) }
            };
            page.Columns.Add(new Column());
            page.Columns.Add(new Column { Chars = 18 });

            Space(page);
            page.Entries.Add(new MenuEntry { Label = MoonsPage.NameOf(level), Big = true });
            Fact(page, "Weather", level.currentWeather == LevelWeatherType.None ? "Clear" : level.currentWeather.ToString());
            Fact(page, "Difficulty", String.IsNullOrEmpty(level.riskLevel) ? "-" : level.riskLevel);
            Space(page);
            Fact(page, "Cost", "$" + cost);
            // When credits fall short, this shows how much is missing instead of what would be
            // left.
            if (cost > terminal.groupCredits) Fact(page, "Missing", "$" + (cost - terminal.groupCredits));
            else Fact(page, "Remaining", "$" + (terminal.groupCredits - cost));
            Space(page);
            page.Entries.Add(new MenuEntry { Label = "[ CONFIRM ]", Command = confirm });
            page.Entries.Add(new MenuEntry { Label = "[ DENY ]", Command = deny });
            return page;
        }

        /// <summary>
        /// Route's two-column rows put the value straight into the second column.
        /// </summary>
        private static void Fact(MenuPage page, string label, string value) =>
            page.Entries.Add(new MenuEntry { Label = label, Cells = new[] { value } });
        private static void Bar(MenuPage page, string text) =>
            page.Entries.Add(new MenuEntry { Label = text, IsHeader = true });
        private static void Space(MenuPage page) =>
            page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
        /// <summary>
        /// The two blank cells push the value into the fourth, right-aligned column.
        /// </summary>
        private static void Line(MenuPage page, string label, string value) =>
            page.Entries.Add(new MenuEntry { Label = label, Cells = new[] { "", "", value } });
    }
}
