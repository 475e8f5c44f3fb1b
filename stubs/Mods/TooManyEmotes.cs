// Stand-in for TooManyEmotes (FlipMods): `emotes` prints its store, `emote <name>` buys one with the crew's credits.
// It tells of its word on the terminal's OTHER page, as mods that add commands do.
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using StandIns;

namespace TooManyEmotes
{
    [BepInPlugin("FlipMods.TooManyEmotes", "TooManyEmotes", "2.2.0")]
    public class TooManyEmotesPlugin : BaseUnityPlugin
    {
        private static readonly (string name, int price)[] Emotes = { ("Dance", 40), ("Wave", 20), ("Salute", 30) };
        private readonly HashSet<string> owned = new HashSet<string> { "Wave" };

        private void Awake() => Words.OnTerminal(this, terminal =>
        {
            TerminalKeyword other = terminal.terminalNodes.allKeywords.FirstOrDefault(keyword => keyword.word == "other");
            if (other != null) other.specialKeywordResult.displayText = other.specialKeywordResult.displayText.TrimEnd('\n') + "\n\n>EMOTES\nTo buy emotes.\n\n";
            Words.Add(terminal, "emotes", typed => Store(terminal));
            Words.Add(terminal, "emote", typed =>
            {
                var (name, price) = Emotes.FirstOrDefault(emote => emote.name.ToLowerInvariant() == Words.Rest(typed).ToLowerInvariant());
                if (name == null) return "No emote called " + Words.Rest(typed) + ".";
                if (owned.Contains(name)) return "You already own " + name + ".";
                if (terminal.groupCredits < price) return "Not enough credits for " + name + ".";
                terminal.groupCredits -= price;
                owned.Add(name);
                return "Bought " + name + ".\n" + Store(terminal);
            });
        });

        private string Store(Terminal terminal) => "[TooManyEmotes]\nStore\n-----------------\n"
            + string.Join("\n", Emotes.Select(emote => "* " + emote.name + " // " + (owned.Contains(emote.name) ? "purchased" : "$" + emote.price)))
            + "\n\nRemaining group credits balance: $" + terminal.groupCredits + ".";
    }
}
