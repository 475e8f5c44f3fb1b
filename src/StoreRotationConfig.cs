/*
 * Reads the per-slot discounts that StoreRotationConfig keeps for the rotating decor store and
 * applies a percentage to a price. Find resolves the mod's networker Instance and StoreRotation
 * properties by reflection once, guarded by looked. Discount finds the node's position in
 * terminal.ShipDecorSelection and reads UnlockableDiscount from the entry at the same position in
 * the rotation. A failure while reading clears the instance property and leaves looked set, so
 * later calls return 0 without searching again.
 */
using System;
using System.Collections;
using HarmonyLib;
using BepInEx.Bootstrap;

namespace ClickableTerminal;

// Reads the discounts StoreRotationConfig puts on the rotating store's items.
static class StoreRotationCompat
{
    internal const string Guid = "pacoito.StoreRotationConfig";

    private static System.Reflection.PropertyInfo instance;
    private static System.Reflection.PropertyInfo rotation;
    private static bool looked;

    internal static bool Installed => Chainloader.PluginInfos.ContainsKey(Guid);

    // A percentage off, or none.
    internal static int Discount(Terminal terminal, TerminalNode node)
    {
        if (node == null || terminal.ShipDecorSelection == null || !Installed)
        {
            return 0;
        }

        try
        {
            Find();
            var current = instance?.GetValue(null);
            var discounts = current != null ? rotation?.GetValue(current) as IEnumerable : null;
            if (discounts == null)
            {
                return 0;
            }

            // Unlockable nodes are matched by shipUnlockableID, so a different node object for the
            // same unlockable still finds its slot. Other nodes are matched by reference. A result
            // of -1 never equals a slot, so the method returns 0.
            var index = node.buyUnlockable
                        ? terminal.ShipDecorSelection.FindIndex(other =>
                              other != null && other.shipUnlockableID == node.shipUnlockableID)
                        : terminal.ShipDecorSelection.IndexOf(node);

            var slot = 0;
            foreach (var offer in discounts)
            {
                if (slot++ == index)
                {
                    // The boxed value is cast straight to int, so the property must hold an int.
                    // An index past the end of the discounts returns 0 after the loop.
                    return (int)offer.GetType()
                                     .GetProperty("UnlockableDiscount", AccessTools.all)
                                     .GetValue(offer);
                }
            }
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("StoreRotationConfig: could not read its discounts: " + e.Message);
            looked = true;
            instance = null;
        }

        return 0;
    }

    // The price with the discount taken off; the part taken off is cut to a whole number.
    internal static int PriceAfter(int price, int discount) => price - (int)(price * (discount / 100f));

    private static void Find()
    {
        if (looked)
        {
            return;
        }

        // Set before the lookups, so a missing type is not searched for again on later calls.
        looked = true;
        var networker = Reflect.Find("StoreRotationConfig.Networking.StoreRotationNetworker");
        instance = networker?.GetProperty("Instance", AccessTools.all);
        rotation = networker?.GetProperty("StoreRotation", AccessTools.all);
    }
}
