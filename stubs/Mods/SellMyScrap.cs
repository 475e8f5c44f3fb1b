// Stand-in for SellMyScrap (Zehs): sells the ship's scrap to the Company from the terminal while the ship is landed at
// the Company building. Its words: sell quota / all / <amount> / item <name> / list, view scrap, view all scrap (a
// catalogue in pages, with prev, next, page <n> and exit), view overtime; a sale waits for confirm or deny.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using com.github.zehsteam.SellMyScrap.Commands;
using com.github.zehsteam.SellMyScrap.Data;
using com.github.zehsteam.SellMyScrap.Helpers;
using com.github.zehsteam.SellMyScrap.Managers;
using com.github.zehsteam.SellMyScrap.Objects;
using StandIns;
using UnityEngine;

namespace com.github.zehsteam.SellMyScrap
{
    [BepInPlugin("com.github.zehsteam.SellMyScrap", "SellMyScrap", "1.13.0")]
    public class Plugin : BaseUnityPlugin
    {
        internal static string SellList = "Golden cup";
        private const int PerPage = 3;
        private int page = 1;

        private void Awake()
        {
            SellList = Config.Bind("Sell", "SellList", "Golden cup", "What sell list sells, comma separated.").Value;
            CommandManager.AwaitingConfirmationCommand = null;
            Words.OnTerminal(this, terminal =>
            {
                // Beside Scrap Bank, which has the plain sell words, its own are spelled with a dash.
                Words.AddLine(typed => typed.StartsWith(BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("GJ.ScrapBank") ? "sell-" : "sell") || typed.StartsWith("view scrap") || typed.StartsWith("view all scrap") || typed == "view overtime"
                    || CommandManager.AwaitingConfirmationCommand != null && (typed == "confirm" || typed == "deny" || typed == "c" || typed == "d"), Answer);
                Words.AddLine(typed => CommandManager.AwaitingConfirmationCommand == "view all scrap"
                    && (typed == "prev" || typed == "next" || typed == "exit" || typed.StartsWith("page ")), Catalogue);
            });
        }

        private string Answer(string typed)
        {
            if (typed == "confirm" || typed == "c") return SellManager.ConfirmSellRequest();
            if (typed == "deny" || typed == "d") { CommandManager.AwaitingConfirmationCommand = null; return "Sell request cancelled."; }
            if (typed == "view overtime") return "Overtime bonus: $" + Overtime(0);
            if (typed.StartsWith("view all scrap")) { page = 1; CommandManager.AwaitingConfirmationCommand = "view all scrap"; return Catalogue("page 1"); }
            if (typed.StartsWith("view scrap")) return Listed(ScrapHelper.InShip(), "");
            if (!SellCommand.CanUseCommand(out TerminalNode refused)) return refused.displayText;
            string what = Words.Rest(typed.Replace("sell-", "sell "));
            List<ItemData> chosen;
            if (what == "quota") what = (TimeOfDay.Instance.profitQuota - TimeOfDay.Instance.quotaFulfilled).ToString();
            if (what == "all") chosen = ScrapHelper.InShip();
            else if (what == "list") chosen = ScrapHelper.GetAllScrapByItemNames(SellList.Split(','), false, false, false);
            else if (what.StartsWith("item ")) chosen = ScrapHelper.GetAllScrapByItemNames(new[] { Words.Rest(what) }, false, false, false);
            else if (int.TryParse(what, out int amount)) chosen = ScrapHelper.Worth(Mathf.CeilToInt(amount / StartOfRound.Instance.companyBuyingRate));
            else return "The following commands are available:\nsell quota\nsell all\nsell <amount>\nsell item <name>\nsell list\nview scrap\nview all scrap\nview overtime";
            if (chosen.Count == 0) return "No scrap to sell.";
            int worth = SellManager.SetScrapToSell(chosen).TotalScrapValue;
            SellManager.CreateSellRequest(SellType.Item, worth, worth, ConfirmationStatus.AwaitingConfirmation, -1, -1);
            CommandManager.AwaitingConfirmationCommand = typed;
            TimeOfDay time = TimeOfDay.Instance;
            int paid = (int)(worth * StartOfRound.Instance.companyBuyingRate);
            return Listed(chosen, "Quota fulfilled: $" + time.quotaFulfilled + " / $" + time.profitQuota
                + (time.quotaFulfilled < time.profitQuota ? " (Need: $" + (time.profitQuota - time.quotaFulfilled) + ")" : "")
                + "\nOvertime bonus: $" + Overtime(paid) + "\nThe Company is buying at %" + (int)(StartOfRound.Instance.companyBuyingRate * 100) + "\n")
                + "\n\nPlease CONFIRM or DENY.";
        }

        private static string Listed(List<ItemData> scrap, string facts) =>
            "Found " + scrap.Count + (scrap.Count == 1 ? " item" : " items") + " with a total value of $" + scrap.Sum(item => item.ScrapValue) + "\n" + facts + "\n"
            + string.Join("\n", scrap.GroupBy(item => item.ItemName).Select(kind => kind.Key + " (x" + kind.Count() + ") : $" + kind.Sum(item => item.ScrapValue)));

        private static int Overtime(int adding)
        {
            TimeOfDay time = TimeOfDay.Instance;
            int over = time.quotaFulfilled + adding - time.profitQuota;
            return over <= 0 ? 0 : over / 5 + 15 * time.daysUntilDeadline;
        }

        // Every kind of scrap there is, a few to a page.
        private string Catalogue(string typed)
        {
            if (typed == "exit") { CommandManager.AwaitingConfirmationCommand = null; return "Closed the scrap catalogue."; }
            List<Item> kinds = Resources.FindObjectsOfTypeAll<GrabbableObject>().Select(item => item.itemProperties)
                .Where(item => item != null && item.isScrap).Distinct().OrderBy(item => item.itemName).ToList();
            int pages = Mathf.Max(1, (kinds.Count + PerPage - 1) / PerPage);
            page = typed == "next" ? page + 1 : typed == "prev" ? page - 1 : int.TryParse(Words.Rest(typed), out int asked) ? asked : page;
            if (page < 1 || page > pages) { page = Mathf.Clamp(page, 1, pages); return "Error: there is no such page.\n" + Catalogue("page " + page); }
            return "Found " + kinds.Count + " total items from all moons. (Page " + page + " / " + pages + ")\n\n"
                + string.Join("\n", kinds.Skip((page - 1) * PerPage).Take(PerPage).Select(item => item.itemName + "    $" + item.minValue + "-$" + item.maxValue))
                + "\n\nThe following commands are available: prev, next, page <n>, exit";
        }
    }
}

namespace com.github.zehsteam.SellMyScrap.Data
{
    public enum SellType { Item }
    public enum ConfirmationStatus { AwaitingConfirmation }
}

namespace com.github.zehsteam.SellMyScrap.Objects
{
    public class ItemData
    {
        public GrabbableObject GrabbableObject { get; set; }
        public string ItemName => GrabbableObject.itemProperties.itemName;
        public int ScrapValue => GrabbableObject.scrapValue;
    }

    public class ScrapToSell
    {
        public List<ItemData> ItemDataList { get; set; }
        public int TotalScrapValue => ItemDataList.Sum(item => item.ScrapValue);
    }
}

namespace com.github.zehsteam.SellMyScrap.Commands
{
    public static class CommandManager
    {
        /// <summary>The command whose question is waiting for an answer.</summary>
        public static string AwaitingConfirmationCommand;
    }

    public static class SellCommand
    {
        /// <summary>Selling needs the ship landed at the Company building.</summary>
        public static bool CanUseCommand(out TerminalNode terminalNode)
        {
            terminalNode = null;
            StartOfRound round = StartOfRound.Instance;
            if (round.shipHasLanded && round.currentLevel.sceneName == "CompanyBuilding") return true;
            terminalNode = ScriptableObject.CreateInstance<TerminalNode>();
            terminalNode.displayText = "You must be landed at The Company building to sell your scrap!";
            return false;
        }
    }
}

namespace com.github.zehsteam.SellMyScrap.Helpers
{
    public static class ScrapHelper
    {
        /// <summary>The scrap lying in the ship, not held.</summary>
        public static List<ItemData> InShip() => Object.FindObjectsOfType<GrabbableObject>()
            .Where(item => item.itemProperties != null && item.itemProperties.isScrap && item.isInShipRoom && !item.isHeld && !item.isPocketed)
            .OrderByDescending(item => item.scrapValue).Select(item => new ItemData { GrabbableObject = item }).ToList();

        public static List<ItemData> GetAllScrapByItemNames(string[] names, bool onlyAllowedScrap, bool onlyUseScrapInShip, bool includeHeld) =>
            InShip().Where(item => names.Any(name => string.Equals(name.Trim(), item.ItemName, System.StringComparison.OrdinalIgnoreCase))).ToList();

        /// <summary>The fewest of the most valuable pieces that reach the value.</summary>
        public static List<ItemData> Worth(int value)
        {
            var chosen = new List<ItemData>();
            foreach (ItemData item in InShip())
                if (chosen.Sum(each => each.ScrapValue) < value) chosen.Add(item);
            return value <= 0 ? new List<ItemData>() : chosen;
        }
    }
}

namespace com.github.zehsteam.SellMyScrap.Managers
{
    public static class SellManager
    {
        private static ScrapToSell selling, requested;
        private static int requestedWorth;

        public static ScrapToSell SetScrapToSell(List<ItemData> items) => selling = new ScrapToSell { ItemDataList = items };

        /// <summary>A request to sell the scrap set by SetScrapToSell, worth value, waits for its confirmation.</summary>
        public static void CreateSellRequest(SellType sellType, int value, int requestedValue, ConfirmationStatus status, int from, int to)
        {
            requested = selling;
            requestedWorth = value;
        }

        /// <summary>Sells what the request waiting asks: the Company pays its rate, which counts to the quota, and the scrap is gone.</summary>
        public static string ConfirmSellRequest()
        {
            CommandManager.AwaitingConfirmationCommand = null;
            if (requested == null) return "Nothing to sell.";
            int paid = (int)(requestedWorth * StartOfRound.Instance.companyBuyingRate);
            Terminal terminal = Object.FindObjectOfType<Terminal>();
            terminal.groupCredits += paid;
            TimeOfDay.Instance.quotaFulfilled += paid;
            foreach (ItemData item in requested.ItemDataList) Object.Destroy(item.GrabbableObject.gameObject);
            string sold = "Sold " + requested.ItemDataList.Count + " items for $" + paid + ".";
            requested = null;
            return sold;
        }
    }
}
