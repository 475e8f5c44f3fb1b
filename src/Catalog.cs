/*
 * Walks every verb in the terminal's keyword tree and each noun paired with it, turning each pair
 * into a Target that holds the command to type, the node behind "confirm" and the price. Each
 * Target is filed by the item, vehicle, unlockable, creature or log id its node carries and, for
 * "route" pairs, by the level it reroutes to. "info" pairs are also kept as raw text and nodes,
 * which About, Excerpt and InfoNode later trim or hand back. Read returns an empty catalog when
 * there is no keyword list and files no routes when StartOfRound has no levels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ClickableTerminal
{
    // Everything the terminal accepts, read from the game's own keyword tree: the item, vehicle and ship
    // unlockable ids a command buys, the bestiary and log ids, and the moon routes. "info" nodes carry
    // each entry's flavour text.
    internal class Catalog
    {
        /// <summary>
        /// Keyed by the id the pair's node buys or opens; when several commands reach one id, Put
        /// decides which one is kept.
        /// </summary>
        internal readonly Dictionary<int, Target> Items = new Dictionary<int, Target>();
        internal readonly Dictionary<int, Target> Vehicles = new Dictionary<int, Target>();
        internal readonly Dictionary<int, Target> Unlockables = new Dictionary<int, Target>();
        internal readonly Dictionary<int, Target> Creatures = new Dictionary<int, Target>();
        internal readonly Dictionary<int, Target> Logs = new Dictionary<int, Target>();
        /// <summary>
        /// Keyed by the level a route's option reroutes to, not by an id.
        /// </summary>
        internal readonly Dictionary<SelectableLevel, Target> Routes = new Dictionary<SelectableLevel, Target>();

        /// <summary>
        /// Raw display text of each "info" node, keyed by noun word; a later pair with the same
        /// word overwrites an earlier one.
        /// </summary>
        private readonly Dictionary<string, string> infoText = new Dictionary<string, string>();
        /// <summary>
        /// The same nodes keyed by the keyword object itself, which InfoNode looks up.
        /// </summary>
        private readonly Dictionary<TerminalKeyword, TerminalNode> infoNodes = new Dictionary<TerminalKeyword, TerminalNode>();

        internal static Catalog Read(Terminal terminal)
        {
            var catalog = new Catalog();
            TerminalKeyword[] keywords = terminal.terminalNodes != null ? terminal.terminalNodes.allKeywords : null;
            SelectableLevel[] levels = StartOfRound.Instance != null ? StartOfRound.Instance.levels : null;
            if (keywords == null) return catalog;

            foreach (TerminalKeyword verb in keywords)
            {
                if (verb == null || !verb.isVerb || verb.compatibleNouns == null || string.IsNullOrWhiteSpace(verb.word)) continue;
                foreach (CompatibleNoun pair in verb.compatibleNouns)
                {
                    TerminalNode node = pair?.result;
                    if (node == null || pair.noun == null || string.IsNullOrWhiteSpace(pair.noun.word)) continue;

                    // A noun whose default verb is this verb can be typed alone: a noun "shovel"
                    // with default verb "buy" gets the command "shovel" rather than "buy shovel".
                    bool byDefault = pair.noun.defaultVerb == verb;
                    var target = new Target
                    {
                        Command = byDefault ? pair.noun.word : verb.word + " " + pair.noun.word,
                        Noun = pair.noun.word,
                        Keyword = pair.noun,
                        Confirm = ConfirmOf(node),
                        Price = node.itemCost
                    };

                    if (verb.word == "info")
                    {
                        catalog.infoText[pair.noun.word] = node.displayText;
                        catalog.infoNodes[pair.noun] = node;
                    }

                    // Only non-info pairs that open no bestiary or log file reach the three shop
                    // tables; Put ignores negative ids, so a node that buys nothing of a kind adds
                    // nothing there.
                    if (verb.word != "info" && node.creatureFileID < 0 && node.storyLogFileID < 0)
                    {
                        Put(catalog.Items, node.buyItemIndex, target, byDefault);
                        Put(catalog.Vehicles, node.buyVehicleIndex, target, byDefault);
                        Put(catalog.Unlockables, node.shipUnlockableID, target, byDefault);
                    }
                    // Creature and log ids are filed for every verb, "info" included.
                    Put(catalog.Creatures, node.creatureFileID, target, byDefault);
                    Put(catalog.Logs, node.storyLogFileID, target, byDefault);

                    // A route also needs the node's options, because the destination sits on an
                    // option's result rather than on the node.
                    if (verb.word == "route" && levels != null && node.terminalOptions != null)
                        catalog.AddRoute(levels, node, target);
                }
            }
            return catalog;
        }

        internal string About(Target target, int sentences, int most)
        {
            string raw;
            // Looks up the info text by the target's noun word, so a "buy" target and the "info"
            // entry for the same noun share a blurb.
            return target == null || !infoText.TryGetValue(target.Noun, out raw) ? null : Excerpt(raw, sentences, most);
        }

        private static readonly Regex Tags = new Regex("<[^>]*>");

        internal static string Excerpt(string raw, int sentences, int most)
        {
            if (string.IsNullOrWhiteSpace(raw)) return null;
            // Tags are stripped before filtering so that markup cannot add words or colons. Lines
            // with a colon, fewer than four space-separated words, or all capitals are dropped as
            // labels and headings.
            IEnumerable<string> lines = Tags.Replace(raw, "").Split('\n')
                .Select(line => line.Trim())
                .Where(line => line.Length > 0 && line.IndexOf(':') < 0 && line.Split(' ').Length >= 4 && !IsHeading(line));
            // The lines are joined, then split on runs of spaces, returns and tabs and rejoined,
            // so every gap becomes one space.
            string text = string.Join(" ", string.Join(" ", lines).Split(new[] { ' ', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            if (text.Length == 0) return null;

            int stop = -1;
            for (int taken = 0; taken < sentences; taken++)
            {
                // Each pass moves to the next '.', '!' or '?'. With sentences 2 and "A b. C d. E
                // f.", stop ends at 8 and the text becomes "A b. C d.". If there are fewer marks,
                // the last one found is used; with none, stop stays -1 and nothing is cut.
                int next = text.IndexOfAny(new[] { '.', '!', '?' }, stop + 1);
                if (next < 0) break;
                stop = next;
            }
            if (stop > 0) text = text.Substring(0, stop + 1);
            if (text.Length > most)
            {
                // With most 20 and a 30-character text whose last space before index 19 is at 14,
                // 14 is past half of 20, so the first 14 characters plus "..." are kept. If no
                // space falls past the half, the cut is made at most - 1 characters.
                int cut = text.LastIndexOf(' ', most - 1);
                text = text.Substring(0, cut > most / 2 ? cut : most - 1) + "...";
            }
            return text;
        }

        private static bool IsHeading(string line)
        {
            // A line counts as a heading if it has at least one letter and upper-casing leaves it
            // unchanged, as in "DANGER LEVEL".
            return line.Any(char.IsLetter) && line == line.ToUpperInvariant();
        }

        // The value of the first labelled line in a body - "HOLDING SIZE: Small" - or null.
        internal static string Field(string raw, string label)
        {
            if (string.IsNullOrEmpty(raw)) return null;
            foreach (string line in Tags.Replace(raw, "").Split('\n'))
            {
                // The label is matched case-insensitively anywhere in the line, and the colon must
                // come at or after it.
                int at = line.IndexOf(label, StringComparison.OrdinalIgnoreCase);
                int colon = at >= 0 ? line.IndexOf(':', at) : -1;
                if (colon > 0)
                {
                    string value = line.Substring(colon + 1).Trim();
                    // An empty value ends the search with null rather than trying later lines.
                    return value.Length > 0 ? value : null;
                }
            }
            return null;
        }

        // The "info" node an entry's flavour text comes from.
        internal TerminalNode InfoNode(Target target)
        {
            TerminalNode node;
            // Matches by keyword object, so a target built from any verb finds the info node of
            // its noun.
            return target == null || target.Keyword == null || !infoNodes.TryGetValue(target.Keyword, out node) ? null : node;
        }

        private void AddRoute(SelectableLevel[] levels, TerminalNode node, Target target)
        {
            // Each option whose result reroutes to an index inside the level array maps that level
            // to this same Target. Its price becomes the larger of the route node's cost and the
            // option result's cost. A later route pair for the same level replaces an earlier one.
            foreach (CompatibleNoun option in node.terminalOptions)
            {
                TerminalNode result = option?.result;
                int index = result != null ? result.buyRerouteToMoon : -1;
                if (index < 0 || index >= levels.Length || levels[index] == null) continue;
                target.Price = Math.Max(node.itemCost, result.itemCost);
                Routes[levels[index]] = target;
            }
        }

        private static TerminalNode ConfirmOf(TerminalNode node)
        {
            if (node.terminalOptions == null) return null;
            foreach (CompatibleNoun option in node.terminalOptions)
                if (option?.noun != null && option.noun.word == "confirm") return option.result;
            return null;
        }

        private static void Put(Dictionary<int, Target> into, int id, Target target, bool isDefault)
        {
            if (id < 0) return;
            // The first pair seen for an id is kept unless a later pair is its noun's default
            // verb, which overwrites it. So "buy X" found before the bare "X" yields "X", and the
            // last of several default pairs wins.
            if (isDefault || !into.ContainsKey(id)) into[id] = target;
        }
    }

}
