using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ClickableTerminal;

// The contracts of Lategame Upgrades that the terminal can help with: the exorcism, the defusal and
// the data retrieval. Each is started with the terminal's own word, and its answer is shown in a
// window of its own.
internal static class LguContracts
{
    #region pieces

    /// <summary>
    /// Owns and Show both tell the contracts' answers apart by these opening words alone, so a
    /// changed wording in an answer stops it being recognised.
    /// </summary>
    private const string Unknown = "There is no known data on";
    private const string Banish = "To banish this spirit";
    private const string Wires = "CUT THE WIRES IN THE FOLLOWING ORDER";

    #endregion

    internal static void Exorcism(Terminal terminal)
    {
        // The bare word brings an answer that Show sorts by its opening words, so the list of
        // spirits and a rite go through the same path.
        Show(terminal, Commands.Ask(terminal, "demon"));
    }

    internal static void Defusal(Terminal terminal)
    {
        Answers.Typed(terminal, "DEFUSAL", "Type the serial number written on the bomb, then Enter. The wrong one gives a wrong order.",
            "lookup ", "LOOK UP", 20);
    }

    internal static void DataRetrieval(Terminal terminal)
    {
        Answers.Typed(terminal, "DATA RETRIEVAL", "Type the IP address shown on the laptop, then Enter. Then log in on the laptop itself.",
            "bruteforce ", "CONNECT", 24);
    }

    #region the answers

    /// <summary>Whether a printed answer comes from one of the three contracts.</summary>
    internal static bool Owns(string printed)
    {
        // A null answer counts as empty and matches none of the openings.
        string sent = (printed ?? "").Trim();
        return sent.StartsWith(Unknown) || sent.StartsWith(Banish) || sent.StartsWith(Wires)
            || sent.StartsWith("YOU MUST BE IN A DEFUSAL CONTRACT") || sent.StartsWith("YOU MUST ENTER A SERIAL NUMBER");
    }

    /// <summary>Shows an answer of one of the contracts in its own window.</summary>
    internal static void Show(Terminal terminal, string answer)
    {
        string text = (answer ?? "").Trim();

        // The list of spirits is offered as buttons, each asking for the rite of that spirit.
        if (text.StartsWith(Unknown))
        {
            // With no colon, IndexOf gives -1 and Substring(0) keeps the whole text, so every line
            // is read as a name.
            int colon = text.IndexOf(':');
            List<string> names = text.Substring(colon + 1).Split('\n')
                .Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
            Window window = new Window
            {
                Title = "EXORCISM",
                Text = "Which spirit is it? Its name is at the pentagram. The rite needs three items placed on it; a wrong one calls something worse.",
            };
            List<ToolButton> buttons = window.Group("SPIRITS");
            foreach (string name in names)
            {
                // Each button keeps the name of its own pass through the loop, lowercased before
                // it is sent.
                buttons.Add(new ToolButton { Label = name, Click = () => Show(terminal, Commands.Ask(terminal, "demon " + name.ToLowerInvariant())) });
            }
            window.Buttons.Add(new ToolButton { Label = "CLOSE", Click = Window.Close });
            Window.Show(window);
            return;
        }

        // "YOU MUST" covers both refusals that Owns accepts for the defusal.
        string heading = text.StartsWith(Banish) ? "EXORCISM"
            : (text.StartsWith(Wires) || text.StartsWith("YOU MUST")) ? "DEFUSAL" : "LATEGAME UPGRADES";

        Window answered = new Window
        {
            Title = heading,
            Text = Window.Tidy(Lines(text)),
        };
        // A rite can lead back to the list of spirits.
        if (text.StartsWith(Banish))
            answered.Buttons.Add(new ToolButton { Label = "OTHER SPIRITS", Click = () => Exorcism(terminal) });
        answered.Buttons.Add(new ToolButton { Label = "CLOSE", Click = Window.Close });
        Window.Show(answered);
    }

    // The first line is set apart from the rest, and empty lines are dropped.
    private static string Lines(string text)
    {
        List<string> lines = text.Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
        // A single line comes back as it was. Otherwise "A\n\n\nB\nC" becomes "A\n\nB\nC".
        return lines.Count < 2 ? text : lines[0] + "\n\n" + string.Join("\n", lines.Skip(1));
    }

    #endregion
}
