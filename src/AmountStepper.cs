using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace ClickableTerminal
{
    // The amount on a confirmation screen, changed without typing it: a - and a + button with the amount between them.
    // Both set playerDefinedAmount and load the same node again, as typing a new amount would.
    internal static class AmountStepper
    {
        internal const string Less = "[ - ]";
        internal const string More = "[ + ]";

        // A confirmation screen that overrides its options, for node -7 or for one of the store's buyable items.
        internal static bool AppliesTo(Terminal terminal, TerminalNode node)
        {
            if (node == null || !node.isConfirmationNode || !node.overrideOptions)
                return false;
            var items = terminal.buyableItemsList;
            // Node -7 has no entry in buyableItemsList, so it passes on its index alone. Any other
            // index must lie inside the list, because Cost reads the item there.
            return node.buyItemIndex == -7 || (items != null && node.buyItemIndex >= 0 && node.buyItemIndex < items.Length);
        }

        internal static void Change(Terminal terminal, int by)
        {
            var node = terminal.currentNode;
            var next = terminal.playerDefinedAmount + by;
            if (!AppliesTo(terminal, node) || !CanSet(terminal, node, next))
                return;   // and nothing, not an error
            terminal.playerDefinedAmount = next;
            terminal.LoadNewNodeIfAffordable(node);   // the screen redraws itself at the new amount
        }

        // Whether an amount can be bought: from 1 to 10, affordable, and within the dropship's 12 places.
        internal static bool CanSet(Terminal terminal, TerminalNode node, int amount)
        {
            if (amount < 1 || amount > 10)
                return false;
            // Node -7 takes nine places per amount, anything else one
            var footprint = node.buyItemIndex == -7 ? 9 : 1;
            return Cost(terminal, node, amount) <= terminal.groupCredits
                && amount * footprint + terminal.numberOfItemsInDropship <= 12;
        }

        private static int Cost(Terminal terminal, TerminalNode node, int amount)
        {
            if (node.buyItemIndex == -7)
                return node.itemCost * amount;   // the node's own cost, per amount
            var percentages = terminal.itemSalesPercentages;
            // An item with no entry in itemSalesPercentages is charged at full price.
            var percent = percentages != null && node.buyItemIndex < percentages.Length ? percentages[node.buyItemIndex] : 100;
            // Worth 400 at 80 percent, amount 3, costs 400 * 0.8 * 3 = 960. The cast drops any
            // fraction rather than rounding it.
            return (int)(terminal.buyableItemsList[node.buyItemIndex].creditsWorth * (percent / 100f) * amount);
        }
    }
}
