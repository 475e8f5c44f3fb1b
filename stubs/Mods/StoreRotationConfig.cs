// Stand-in for StoreRotationConfig (pacoito): on each rotation of the store it puts every decoration and suit on offer and
// gives each a discount, between its configured least and most, which the networker holds as StoreRotation; a decoration
// on offer is charged at its price less its discount.
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace StoreRotationConfig
{
    [BepInPlugin("pacoito.StoreRotationConfig", "StoreRotationConfig", "2.5.0")]
    public class StoreRotationConfigPlugin : BaseUnityPlugin
    {
        internal static int Least = 10, Most = 50;

        private void Awake()
        {
            Least = Config.Bind("Sales", "minDiscount", 10, "The least discount, in percent.").Value;
            Most = Config.Bind("Sales", "maxDiscount", 50, "The most discount, in percent.").Value;
            new GameObject("StoreRotationNetworker").AddComponent<Networking.StoreRotationNetworker>();
            new Harmony("standins.storerotation").CreateClassProcessor(typeof(Networking.StoreRotationNetworker)).Patch();
            new Harmony("standins.storerotation").CreateClassProcessor(typeof(Networking.Discounted)).Patch();
        }
    }
}

namespace StoreRotationConfig.Networking
{
    public class Offer
    {
        public int UnlockableDiscount { get; set; }
    }

    [HarmonyPatch(typeof(Terminal), nameof(Terminal.RotateShipDecorSelection))]
    public class StoreRotationNetworker : MonoBehaviour
    {
        public static StoreRotationNetworker Instance { get; private set; }

        /// <summary>A discount for each decoration on offer, in the order of the terminal's selection.</summary>
        public List<Offer> StoreRotation { get; } = new List<Offer>();

        private void Awake() => Instance = this;

        private static void Postfix(Terminal __instance)
        {
            __instance.ShipDecorSelection.Clear();
            Instance.StoreRotation.Clear();
            foreach (UnlockableItem unlockable in StartOfRound.Instance.unlockablesList.unlockables)
                if (unlockable.shopSelectionNode != null && !unlockable.alwaysInStock && !unlockable.hasBeenUnlockedByPlayer)
                {
                    __instance.ShipDecorSelection.Add(unlockable.shopSelectionNode);
                    int steps = (StoreRotationConfigPlugin.Most - StoreRotationConfigPlugin.Least) / 10;
                    Instance.StoreRotation.Add(new Offer { UnlockableDiscount = StoreRotationConfigPlugin.Least + 10 * Random.Range(0, steps + 1) });
                }
        }
    }

    // The price asked and charged for a decoration on offer is its price less its discount, for that purchase only.
    [HarmonyPatch(typeof(Terminal), nameof(Terminal.LoadNewNodeIfAffordable))]
    public static class Discounted
    {
        private static void Prefix(Terminal __instance, TerminalNode node, out int __state)
        {
            __state = node.itemCost;
            int at = node.buyUnlockable ? __instance.ShipDecorSelection.FindIndex(offered => offered.shipUnlockableID == node.shipUnlockableID) : -1;
            if (at >= 0 && at < StoreRotationNetworker.Instance.StoreRotation.Count)
                node.itemCost -= (int)(node.itemCost * (StoreRotationNetworker.Instance.StoreRotation[at].UnlockableDiscount / 100f));
        }

        private static void Postfix(TerminalNode node, int __state) => node.itemCost = __state;
    }
}
