/*
 * Keeps the player's intended order as item index to amount, and places it with the game in
 * batches. Cart checks each addition against the dropship limit and against group credits at sale
 * prices. Tidy drops indices past the end of the store list or with no item. CartPage.Order starts
 * a coroutine that sends each line's confirm command in batches of up to 12, waiting a frame after
 * each. A batch counts as bought only if credits fell or the dropship count rose. Bought items
 * leave the cart and the rest stay, and a receipt window shows both.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ClickableTerminal
{
    // What you mean to order, kept here rather than trusted to the game.

    internal static class Cart
    {
        /// <summary>
        /// The total number of items across all lines, not the number of lines.
        /// </summary>
        internal static int Count => Amounts.Values.Sum();
        /// <summary>
        /// Lines sorted by item index and copied to a list, so callers hold a snapshot.
        /// </summary>
        internal static IEnumerable<KeyValuePair<int, int>> Lines => Amounts.OrderBy(pair => pair.Key).ToList();

        /// <summary>
        /// Store item index to amount. It never holds zero, since Remove deletes a line that
        /// reaches it.
        /// </summary>
        private static readonly Dictionary<int, int> Amounts = new Dictionary<int, int>();

        internal static int Of(int item) => Amounts.TryGetValue(item, out var amount) ? amount : 0;

        // The price after any sale; 0 when the item isn't in the store.
        internal static int PriceOf(Terminal terminal, int item)
        {
            var buyables = terminal.buyableItemsList;
            if (buyables == null || item < 0 || item >= buyables.Length || buyables[item] == null) return 0;
            var sales = terminal.itemSalesPercentages;
            // Missing sale data counts as 100 percent. Worth 50 at 80 percent gives (int)(50 *
            // 0.8) = 40, and the cast rounds down.
            var percent = sales != null && item < sales.Length ? sales[item] : 100;
            return (int)(buyables[item].creditsWorth * (percent / 100f));
        }

        internal static int Total(Terminal terminal) =>
            Amounts.Sum(pair => PriceOf(terminal, pair.Key) * pair.Value);

        /// <summary>
        /// Items in the cart plus items already in the dropship must stay under the limit. With a
        /// limit of 12, 4 in the dropship and 7 in the cart, 11 &lt; 12, so one more fits. The
        /// running total plus this item must not exceed credits.
        /// </summary>
        internal static bool CanAdd(Terminal terminal, int item) =>
            Count + terminal.numberOfItemsInDropship < DropshipLimit.Value
            && Total(terminal) + PriceOf(terminal, item) <= terminal.groupCredits;

        internal static bool Add(Terminal terminal, int item)
        {
            if (!CanAdd(terminal, item)) return false;
            Amounts[item] = Of(item) + 1;
            return true;
        }

        // Anything under 1 comes out of the cart.
        internal static void Remove(int item)
        {
            // Removing an item that isn't in the cart changes nothing: Of gives 0, left is -1, and
            // the missing key is simply not removed.
            var left = Of(item) - 1;
            if (left > 0) Amounts[item] = left;
            else Amounts.Remove(item);
        }

        internal static void Clear() => Amounts.Clear();

        // Drops items the store no longer has.
        internal static void Tidy(Terminal terminal)
        {
            var buyables = terminal.buyableItemsList;
            // Keys are copied first because the dictionary changes inside the loop.
            foreach (var item in Amounts.Keys.ToList())
                if (buyables == null || item >= buyables.Length || buyables[item] == null)
                    Amounts.Remove(item);
        }
    }

    // The page for the cart, and what confirming it sends to the game.

    internal static class CartPage
    {
        /// <summary>
        /// One cart line's outcome: how many were asked for, how many went through, and what
        /// credits actually dropped by.
        /// </summary>
        private class Line
        {
            internal string Name;
            internal int Amount;
            internal int Bought;
            internal int Cost;
            internal string Answer; // the game's reason, once an order stops short
        }

        /// <summary>
        /// Set while the coroutine runs. Order returns at once while it is true.
        /// </summary>
        private static bool ordering;

        // One at a time, each answered before the next goes, so the bill is in what
        // the store charged rather than what the list said it would.
        internal static void Order(Terminal terminal)
        {
            // An empty cart does nothing and shows no window.
            if (ordering || Cart.Count == 0) return;
            ordering = true;
            Window.Show(new Window { Title = "CART", Text = "Ordering..." });
            // The cart is snapshotted here, so anything added mid-order isn't sent this time.
            terminal.StartCoroutine(OrderLines(terminal, Cart.Lines.ToList()));
        }

        private static IEnumerator OrderLines(Terminal terminal, List<KeyValuePair<int, int>> cart)
        {
            var catalog = Catalog.Read(terminal);
            var items = terminal.buyableItemsList;
            var lines = new List<Line>();

            foreach (var pair in cart)
            {
                var item = pair.Key;
                var line = new Line { Name = items[item].itemName, Amount = pair.Value };
                lines.Add(line);

                // Items with no catalog target or no confirm command are reported as no longer
                // sold and stay in the cart.
                if (!catalog.Items.TryGetValue(item, out var target) || target.Confirm == null)
                {
                    line.Answer = "The store does not sell it any more.";
                    continue;
                }

                var left = pair.Value;
                while (left > 0)
                {
                    var credits = terminal.groupCredits;
                    var onRoute = terminal.numberOfItemsInDropship;
                    // For example, 30 of one item goes out as 12, 12, then 6.
                    var amount = Mathf.Min(left, 12); // at most 12 per order
                    var answer = Commands.Act(terminal, target.Confirm, amount);
                    left -= amount;
                    // Waits a frame so the check below reads credits and the dropship count after
                    // the command has had time to act.
                    yield return null;

                    // Either falling credits or a rise in the dropship count counts as success, so
                    // a batch that costs nothing still counts once it reaches the dropship.
                    if (terminal.groupCredits < credits || terminal.numberOfItemsInDropship > onRoute)
                    {
                        line.Bought += amount;
                        // Cost is what credits actually dropped by, and never less than 0.
                        line.Cost += Mathf.Max(0, credits - terminal.groupCredits);
                        continue;
                    }

                    // Stopped short: still broke, or the ship is full. The rest stays in the cart.
                    line.Answer = FirstLine(answer);
                    // The first refused batch ends this line. Later batches aren't tried, and
                    // their amount stays in the cart.
                    break;
                }

                if (line.Bought > 0)
                {
                    // Cart.Remove takes one at a time, so this removes exactly the bought amount
                    // and leaves the rest.
                    for (var i = 0; i < line.Bought; i++) Cart.Remove(item);
                }
            }

            // Cleared before the receipt shows, so a new order can start from it.
            ordering = false;
            Window.Show(Receipt(terminal, lines));
            Navigator.Rebuild(terminal);
        }

        private static string FirstLine(string answer)
        {
            // Strips rich-text tags, then keeps the first line that isn't blank, trimmed. It is
            // empty when there is none.
            return Regex.Replace(answer ?? "", "<[^>]*>", "").Split('\n').Select(each => each.Trim())
                        .FirstOrDefault(each => each.Length > 0) ?? "";
        }

        // What was actually charged, and what is left over.
        private static Window Receipt(Terminal terminal, List<Line> lines)
        {
            // A line can be in both lists: 7 asked for with 5 bought puts 5 in paid and 2 in
            // missed.
            var paid = lines.Where(line => line.Bought > 0).ToList();
            var missed = lines.Where(line => line.Bought < line.Amount).ToList();

            var text = new StringBuilder();
            foreach (var line in paid) text.Append(line.Bought).Append("x ").Append(line.Name).Append("<pos=75%>$").Append(line.Cost).Append('\n');
            if (paid.Count > 0)
            {
                text.Append("\nTotal<pos=75%>$").Append(paid.Sum(line => line.Cost));
                text.Append("\nNew balance<pos=75%>$").Append(terminal.groupCredits);
                // This counts everything in the dropship, including items ordered before this
                // order.
                text.Append("\n").Append(terminal.numberOfItemsInDropship).Append(" on the way. The dropship delivers on the hour.\n");
            }
            if (missed.Count > 0)
            {
                // The blank line before this section appears only when a paid section comes first.
                text.Append(paid.Count > 0 ? "\n" : "").Append("NOT ORDERED (still in the cart)").Append('\n');
                foreach (var line in missed)
                {
                    text.Append(line.Amount - line.Bought).Append("x ").Append(line.Name);
                    if (!String.IsNullOrEmpty(line.Answer)) text.Append("\n<alpha=#99>  ").Append(line.Answer).Append("<alpha=#FF>");
                    text.Append('\n');
                }
            }
            return new Window
            {
                Title = paid.Count > 0 ? "ORDER PLACED" : "NOTHING WAS ORDERED",
                Text = text.ToString().TrimEnd()
            };
        }
    }
}
