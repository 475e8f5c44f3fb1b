// Stand-in for Scrap Bank (GJ): scrap in the ship turned into scrap money kept in the bank, and scrap money sold to the
// Company while landed there. Its screens start with an `=== heading ===`; a store asks CONFIRM or DENY, or 1 / 2,
// and a list of the ship's scrap is stored from by typing an item's number.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using StandIns;
using UnityEngine;
using Object = UnityEngine.Object;

namespace ScrapBank
{
    [BepInPlugin("GJ.ScrapBank", "ScrapBank", "1.2.0")]
    public class ScrapBankPlugin : BaseUnityPlugin
    {
        private List<GrabbableObject> listed = new List<GrabbableObject>(), asked;

        private void Awake()
        {
            ScrapBankManager.Balance = 0;
            Words.OnTerminal(this, terminal =>
            {
                Words.AddLine(typed => typed == "bank" || typed.StartsWith("bank ") || typed == "scrap" || typed.StartsWith("scrap ")
                    || (typed == "sell" || typed.StartsWith("sell ")), Answer);
                Words.AddLine(typed => (asked != null || listed.Count > 0) && (int.TryParse(typed, out _) || typed == "cancel" || asked != null && (typed == "confirm" || typed == "deny")), Chosen);
            });
        }

        private string Answer(string typed)
        {
            string[] words = typed.Split(' ');
            string verb = words.Length > 1 ? words[1] : "";
            asked = null;
            listed.Clear();
            if (words[0] == "bank") return "=== SCRAP BANK ===\nScrap money: $" + ScrapBankManager.Balance;
            if (words[0] == "sell") return Sell(verb == "quota" ? Mathf.CeilToInt((TimeOfDay.Instance.profitQuota - TimeOfDay.Instance.quotaFulfilled) / StartOfRound.Instance.companyBuyingRate)
                : verb == "all" ? ScrapBankManager.Balance : int.TryParse(verb, out int amount) ? amount : 0);
            if (verb == "" || verb == "list")
            {
                listed = ScrapBankManager.Storable();
                return "=== STORE SCRAP ===\n" + string.Join("\n", listed.Select((item, at) => (at + 1) + ". " + item.itemProperties.itemName + "  $" + item.scrapValue))
                    + "\nType a number and ENTER to store that item.";
            }
            int most = verb == "all" ? int.MaxValue : int.TryParse(verb, out int upTo) ? upTo : 0;
            asked = new List<GrabbableObject>();
            foreach (GrabbableObject item in ScrapBankManager.Storable().OrderByDescending(item => item.scrapValue))
                if (asked.Sum(each => each.scrapValue) + item.scrapValue <= most) asked.Add(item);
            return "=== STORE " + (verb == "all" ? "ALL" : "$" + most) + " ===\nStore " + asked.Count + " items worth $" + asked.Sum(item => item.scrapValue)
                + "? CONFIRM or DENY\n1 / CONFIRM\n2 / CANCEL";
        }

        private string Chosen(string typed)
        {
            List<GrabbableObject> storing = asked != null ? (typed == "1" || typed == "confirm" ? asked : new List<GrabbableObject>())
                : int.TryParse(typed, out int number) && number >= 1 && number <= listed.Count ? new List<GrabbableObject> { listed[number - 1] } : new List<GrabbableObject>();
            asked = null;
            listed.Clear();
            if (storing.Count == 0) return "=== CANCELLED ===\nNothing was stored.";
            int value = storing.Sum(item => item.scrapValue);
            foreach (GrabbableObject item in storing) ScrapBankManager.BeginStoreItem(item.NetworkObjectId, null, out _);
            return "=== STORED ===\nStored " + storing.Count + " items for $" + value + ".\nScrap money: $" + ScrapBankManager.Balance;
        }

        private static string Sell(int amount)
        {
            StartOfRound round = StartOfRound.Instance;
            if (!round.shipHasLanded || round.currentLevel.sceneName != "CompanyBuilding") return "=== SELL ===\nScrap money can only be sold at the Company.";
            amount = Mathf.Clamp(amount, 0, ScrapBankManager.Balance);
            int paid = (int)(amount * round.companyBuyingRate);
            ScrapBankManager.Balance -= amount;
            Object.FindObjectOfType<Terminal>().groupCredits += paid;
            TimeOfDay.Instance.quotaFulfilled += paid;
            return "=== SOLD ===\nSold $" + amount + " of scrap money for $" + paid + ".";
        }
    }

    public static class ScrapBankManager
    {
        internal static int Balance;

        public class StoreResult
        {
            public string Message { get; set; }
        }

        /// <summary>Scrap in the ship, not held, and worth something.</summary>
        public static bool IsEligibleShipScrap(GrabbableObject item) =>
            item.itemProperties != null && item.itemProperties.isScrap && item.isInShipRoom && !item.isHeld && !item.isPocketed && item.scrapValue > 0;

        internal static List<GrabbableObject> Storable() => Object.FindObjectsOfType<GrabbableObject>().Where(IsEligibleShipScrap)
            .OrderBy(item => item.itemProperties.itemName).ToList();

        /// <summary>Stores the item: its value goes into the bank and the item is gone.</summary>
        public static bool BeginStoreItem(ulong networkObjectId, Action<StoreResult> done, out string error)
        {
            GrabbableObject item = Object.FindObjectsOfType<GrabbableObject>().FirstOrDefault(each => each.NetworkObjectId == networkObjectId);
            error = item == null ? "There is no such item." : !IsEligibleShipScrap(item) ? item.itemProperties.itemName + " cannot be stored." : null;
            if (error != null) return false;
            Balance += item.scrapValue;
            string message = "Stored " + item.itemProperties.itemName + " for $" + item.scrapValue + ".";
            Object.Destroy(item.gameObject);
            done?.Invoke(new StoreResult { Message = message });
            return true;
        }
    }

    public static class NetworkBridge
    {
        /// <summary>A client asks the host to store the item.</summary>
        public static void RequestStoreItem(ulong networkObjectId) => ScrapBankManager.BeginStoreItem(networkObjectId, null, out _);
    }
}
