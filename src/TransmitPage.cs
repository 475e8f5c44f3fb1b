using UnityEngine;

namespace ClickableTerminal
{
    // TRANSMIT: the ship's signal translator says up to ten characters to the crew, typed in a window of its own.
    internal static class TransmitPage
    {
        private const string Prefix = "transmit ";      // the game's own command
        private const int Longest = 10;                 // the most characters sent

        internal static bool Handles(string verb) => verb == "transmit";

        // Opens a window to type the message in, with SEND and CANCEL.
        internal static void ShowWindow(Terminal terminal)
        {
            // Without a signal translator the window never opens; the store offer is shown
            // instead.
            if (UnityEngine.Object.FindObjectOfType<SignalTranslator>() == null)
            {
                Missing(terminal);
                return;
            }
            // The message is typed on the input line, and SEND reads it from there with
            // Commands.Typed.
            Commands.Type(terminal, "");                      // an empty input line to type the message on
            Window.Show(new Window
            {
                Title = "TRANSMIT",
                Text = string.Format("Type the message and press Enter or SEND. Up to {0} characters reach the crew.", Longest),
                Longest = Longest,
                Send = message => Send(terminal, message),    // Enter on the window is SEND
                Buttons =
                {
                    new ToolButton { Label = "SEND", Click = () => Send(terminal, Commands.Typed(terminal)) },
                    new ToolButton { Label = "CANCEL", Click = Window.Close }
                }
            });
        }

        // Sends it, cut to the longest allowed, and shows the terminal's answer in a window of its own.
        private static void Send(Terminal terminal, string message)
        {
            // The message is trimmed before the checks. A blank message sends nothing and leaves
            // the window as it is.
            message = (message ?? "").Trim();
            if (message.Length == 0)
                return;
            if (message.Length > Longest)
                message = message.Substring(0, Longest);
            Commands.Type(terminal, "");
            var answer = Commands.Ask(terminal, Prefix + message);
            Window.Show(new Window { Title = "TRANSMIT", Text = Window.Tidy(answer, "") });
        }

        private static void Missing(Terminal terminal)
        {
            StorePage.OfferUpgrade(terminal, "Signal translator", "The ship has no signal translator. It is sold in the store, with the ship upgrades.");
        }
    }
}
