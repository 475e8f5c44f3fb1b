// Stand-ins for three mods of a single word each: ExtraDaysToDeadline (`buyday`), TooMuchScrap (`merge`) and
// WeatherReroll (`reroll`), each doing its work on the world.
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

        private void Awake() => Words.OnTerminal(this, terminal => Words.Add(terminal, "buyday", typed =>
        {
            if (terminal.groupCredits < Price) return "An extra day costs $" + Price + ".";
            terminal.groupCredits -= Price;
            TimeOfDay.Instance.daysUntilDeadline++;
            return "One more day bought: " + TimeOfDay.Instance.daysUntilDeadline + " days to the deadline.";
        }));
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
                level.currentWeather = (LevelWeatherType)Random.Range(-1, 6);
            return "The weather was rolled again for $" + price + ".";
        }));
    }
}
