// Stand-in for Operator (seeya): the camcorder's cassettes, kept in a library here, played, saved and deleted by their words.
// `transfer` puts the cassette playing on the ship's monitor, and says which.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using StandIns;

namespace Operator
{
    [BepInPlugin("com.seeya.operator", "Operator", "1.0.0")]
    public class Cassettes : BaseUnityPlugin
    {
        private readonly List<string> recorded = new List<string> { "A1", "B2", "C3" }, saved = new List<string>();
        private string playing;

        private void Awake() => Words.OnTerminal(this, terminal =>
        {
            Words.Add(terminal, "cassettes", typed => saved.Count == 0 ? "No saved cassettes." : "SAVED CASSETTES\n" + string.Join("\n", saved.Select(id => "* " + id)));
            Words.Add(terminal, "play", typed => Known(Words.Rest(typed), id => { playing = id; return "Playing cassette " + id + "."; }));
            Words.Add(terminal, "stop", typed => playing == null ? "Nothing is playing." : "Stopped cassette " + Take() + ".");
            Words.Add(terminal, "pause", typed => playing == null ? "Nothing is playing." : "Paused.");
            Words.Add(terminal, "resume", typed => playing == null ? "Nothing is playing." : "Playing cassette " + playing + ".");
            foreach (string each in new[] { "slow", "normal", "fast", "turbo" })
                Words.Add(terminal, each, typed => "Speed: " + each + ".");
            Words.Add(terminal, "volume", typed => int.TryParse(Words.Rest(typed), out int set) && set >= 0 && set <= 100 ? "Volume: " + set + "." : "Volume goes from 0 to 100.");
            Words.Add(terminal, "save", typed => Known(Words.Rest(typed), id => { if (!saved.Contains(id)) saved.Add(id); return "Saved cassette " + id + "."; }));
            Words.Add(terminal, "delete", typed => saved.Remove(Words.Rest(typed).ToUpperInvariant()) ? "Deleted cassette " + Words.Rest(typed).ToUpperInvariant() + "." : "No saved cassette " + Words.Rest(typed) + ".");
            Words.Add(terminal, "transfer", typed => playing == null ? "Nothing is playing." : "Cassette " + playing + " is on the ship's monitor.");
        });

        private string Take() { string was = playing; playing = null; return was; }

        private string Known(string id, System.Func<string, string> then) =>
            recorded.Contains(id.ToUpperInvariant()) ? then(id.ToUpperInvariant()) : "No cassette with the ID " + id + ".";
    }
}
