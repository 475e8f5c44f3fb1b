// Stand-in for TerminalSeedPicker (thej01): `get seed`, `set seed <seed>` and `random seed`, on the round's own seed.
using BepInEx;
using StandIns;

namespace TerminalSeedPicker
{
    [BepInPlugin("thej01.lc.TerminalSeedPicker", "TerminalSeedPicker", "1.1.0")]
    public class SeedPicker : BaseUnityPlugin
    {
        private void Awake() => Words.OnTerminal(this, terminal =>
        {
            Words.Add(terminal, "get", typed => !StartOfRound.Instance.shipHasLanded ? "Land first to see the seed."
                : "The seed of this moon is " + StartOfRound.Instance.randomMapSeed + ".");
            Words.Add(terminal, "set", typed => Set(Words.Rest(typed, 2)));
            Words.Add(terminal, "random", typed => Set(UnityEngine.Random.Range(1, 100000000).ToString()));
        });

        private static string Set(string seed)
        {
            if (!StartOfRound.Instance.inShipPhase) return "The seed can only be set in orbit.";
            if (seed.Length == 0) return "Type a seed after set seed.";
            StartOfRound.Instance.randomMapSeed = int.TryParse(seed, out int number) ? number : seed.GetHashCode() & int.MaxValue;
            return "The next moon is built from seed " + StartOfRound.Instance.randomMapSeed + ".";
        }
    }
}
