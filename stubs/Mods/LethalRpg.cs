// Stand-in for LethalRPG (cucumis): XP points spent on levels of upgrades, in four lists, with stats and a refund.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using StandIns;

namespace LethalRPG
{
    [BepInPlugin("cucumis.lethalrpg", "LethalRPG", "1.0.0")]
    public class LethalRpgPlugin : BaseUnityPlugin
    {
        private static readonly Dictionary<string, (string name, int cap)[]> Lists = new Dictionary<string, (string, int)[]>
        {
            [""] = new[] { ("Stamina", 5), ("Strength", 5), ("Jump", 3) },
            ["tools"] = new[] { ("Battery", 4), ("Shovel swing", 3) },
            ["unique"] = new[] { ("Night vision", 1) },
            ["ult"] = new[] { ("Second wind", 1) },
        };

        private readonly Dictionary<string, int> levels = new Dictionary<string, int>();
        private int points = 6;

        private void Awake() => Words.OnTerminal(this, terminal => Words.Add(terminal, "rpg", typed => Answer(Words.Rest(typed).ToLowerInvariant())));

        private string Answer(string asked)
        {
            if (Lists.ContainsKey(asked)) return List(asked);
            if (asked.StartsWith("buy ")) return Buy(asked.Substring(4).Trim());
            if (asked == "stats") return "Points to spend: " + points + "\n" + string.Join("\n", levels.Select(level => level.Key + ": Lv " + level.Value));
            if (asked == "crew") return "The crew: " + GameNetworkManager.Instance.localPlayerController.playerUsername + ", " + levels.Values.Sum() + " levels bought.";
            if (asked == "build") return "Build: " + (levels.Count == 0 ? "nothing bought" : string.Join(", ", levels.Select(level => level.Key + " " + level.Value)));
            if (asked == "info") return "Spend the points you earn on levels of upgrades. rpg refund gives them all back.";
            if (asked == "refund") return "A refund takes back " + levels.Values.Sum() + " levels and gives back their points. Type rpg refund confirm.";
            if (asked == "refund confirm") { points += levels.Values.Sum(); levels.Clear(); return "Refunded. Points to spend: " + points + "."; }
            return "Unknown rpg command.";
        }

        private string List(string which) =>
            "UPGRADES  (points: " + points + ")\n\n" + string.Join("\n", Lists[which].Select(upgrade => "* " + upgrade.name + "    Lv " + Level(upgrade.name) + " / " + upgrade.cap))
            + "\n\nPages: rpg, rpg tools, rpg unique, rpg ult\nBuy: rpg buy <name>";

        private int Level(string name) => levels.TryGetValue(name, out int level) ? level : 0;

        private string Buy(string name)
        {
            var upgrade = Lists.Values.SelectMany(list => list).FirstOrDefault(each => each.name.ToLowerInvariant() == name);
            if (upgrade.name == null) return "No upgrade called " + name + ".";
            if (Level(upgrade.name) >= upgrade.cap) return upgrade.name + " is at its highest level.";
            if (points < 1) return "No points left to spend.";
            points--;
            levels[upgrade.name] = Level(upgrade.name) + 1;
            return "Bought " + upgrade.name + " Lv " + levels[upgrade.name] + ".";
        }
    }
}
