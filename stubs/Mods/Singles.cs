// Stand-ins for three mods of a single word each: ExtraDaysToDeadline (`buyday`, asked first), TooMuchScrap (`merge`,
// pieces of scrap of one kind in the ship made one) and WeatherReroll (`reroll`, among each moon's possible weathers),
// each doing its work on the world.
using System.Linq;
using BepInEx;
using StandIns;
using UnityEngine;

namespace ExtraDaysToDeadline
{
    [BepInPlugin("ExtraDaysToDeadline", "ExtraDaysToDeadline", "1.0.0")]
    public class ExtraDays : BaseUnityPlugin
    {
        private const int Price = 50;

        // It asks first: CONFIRM buys the day, DENY buys nothing.
        private void Awake() => Words.OnTerminal(this, terminal =>
        {
            TerminalNode asked = Words.Add(terminal, "buyday", typed => terminal.groupCredits < Price ? "An extra day costs $" + Price + "."
                : "Buy one more day before the deadline for $" + Price + "?\n\nPlease CONFIRM or DENY.");
            asked.overrideOptions = true;
            asked.terminalOptions = new[]
            {
                new CompatibleNoun { noun = Keyword(terminal, "confirm"), result = Words.Answered("buydayConfirmed", typed =>
                {
                    if (terminal.groupCredits < Price) return "An extra day costs $" + Price + ".";
                    terminal.groupCredits -= Price;
                    TimeOfDay.Instance.daysUntilDeadline++;
                    return "One more day bought: " + TimeOfDay.Instance.daysUntilDeadline + " days to the deadline.";
                }) },
                new CompatibleNoun { noun = Keyword(terminal, "deny"), result = Words.Answered("buydayDenied", typed => "No day was bought.") },
            };
        });

        private static TerminalKeyword Keyword(Terminal terminal, string word) => terminal.terminalNodes.allKeywords.First(keyword => keyword.word == word);
    }
}

namespace TooMuchScrap
{
    [BepInPlugin("abu.TooMuchScrap", "TooMuchScrap", "1.0.0")]
    public class Merger : BaseUnityPlugin
    {
        private void Awake() => Words.OnTerminal(this, terminal => Words.Add(terminal, "merge", typed =>
        {
            var kinds = Object.FindObjectsOfType<GrabbableObject>().Where(item => item.isInShipRoom && item.itemProperties != null && item.itemProperties.isScrap)
                .GroupBy(item => item.itemProperties).Where(kind => kind.Count() > 1).ToList();
            foreach (var kind in kinds)
            {
                GrabbableObject kept = kind.First();
                foreach (GrabbableObject merged in kind.Skip(1)) { kept.scrapValue += merged.scrapValue; Object.Destroy(merged.gameObject); }
            }
            return kinds.Count == 0 ? "Nothing to merge." : "Merged " + kinds.Count + " kinds of scrap.";
        }));
    }
}

namespace WeatherReroll
{
    [BepInPlugin("BLUJAY.WeatherReroll", "WeatherReroll", "1.0.0")]
    public class Reroll : BaseUnityPlugin
    {
        private int rolled;

        private void Awake() => Words.OnTerminal(this, terminal => Words.Add(terminal, "reroll", typed =>
        {
            int price = 20 * (rolled + 1);
            if (terminal.groupCredits < price) return "A reroll costs $" + price + " now.";
            terminal.groupCredits -= price;
            rolled++;
            foreach (SelectableLevel level in StartOfRound.Instance.levels)
            {
                var possible = level.randomWeathers.Select(each => each.weatherType).Prepend(LevelWeatherType.None).ToArray();
                level.currentWeather = possible[Random.Range(0, possible.Length)];
            }
            return "The weather was rolled again for $" + price + ".";
        }));
    }
}
