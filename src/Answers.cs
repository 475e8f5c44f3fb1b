using System;

namespace ClickableTerminal
{
    // Shows the game's answers to commands in a window.

    internal static class Answers
    {
        // Runs a command and shows what the game answered.
        internal static void Run(Terminal terminal, string title, string command, bool ask = false)
        {
            Show(terminal, title, Commands.Ask(terminal, new[] { command }), ask);
        }

        // Asks before running a command.
        internal static void AskFirst(Terminal terminal, string title, string question, string yes, string command)
        {
            Window.Show(new Window
            {
                Title = title,
                Text = question,
                Buttons =
                {
                    new ToolButton { Label = yes, Click = () => Run(terminal, title, command) },
                    new ToolButton { Label = "CANCEL", Click = Window.Close },
                }
            });
        }

        private static void Show(Terminal terminal, string title, string answer, bool forced = false)
        {
            var window = new Window { Title = title, Text = Window.Tidy(answer, "") };

            // If the game's waiting, keep it waiting: show its CONFIRM/DENY here. Otherwise the
            // next command would be swallowed as the answer to that question and never run.
            var pending = terminal.currentNode;
            // Three things keep CONFIRM/DENY up: the caller asked for them, unless the answer
            // reports another mod failing; the text itself asks; or the node the game now waits on
            // has a confirm option.
            var asks = (!answer.Contains("[Another mod failed") && forced)
                       || ResultPages.AsksToConfirm(answer)
                       || (pending != null && pending.overrideOptions
                           && pending.terminalOptions != null
                           && Array.Exists(pending.terminalOptions, option =>
                               option != null && option.noun != null && option.noun.word == "confirm"));

            if (asks)
            {
                window.Buttons.Add(new ToolButton
                {
                    Label = "CONFIRM",
                    Click = () =>
                    {
                        // Confirming shows the game's answer in a new window, which can itself ask
                        // again, and then rebuilds the menus.
                        Show(terminal, title, Commands.Ask(terminal, new[] { "confirm" }));
                        Navigator.Rebuild(terminal);
                    }
                });
                window.Buttons.Add(new ToolButton
                {
                    Label = "DENY",
                    Click = () =>
                    {
                        Commands.Ask(terminal, new[] { "deny" });
                        Window.Drop();
                    }
                });
            }
            else
            {
                window.Buttons.Add(new ToolButton { Label = "OK", Click = Window.Close });
            }

            Window.Show(window);
        }

        // A window where you type what gets sent, in the game's own format.
        // extras are buttons from what's on screen, for filling in the rest of the command.
        internal static void Typed(Terminal terminal, string title, string prompt, string prefix,
                                   string send, int longest, params ToolButton[] extras)
        {
            // The typed line is emptied first, so nothing left in it ends up in front of what the
            // player types.
            Commands.Type(terminal, "");
            var window = new Window { Title = title, Text = prompt, Longest = longest };
            window.Send = text =>
            {
                // Blank or null input sends nothing. Anything else goes out as the prefix followed
                // by the trimmed text.
                text = (text ?? "").Trim();
                if (text.Length == 0) return;
                Commands.Type(terminal, "");
                Run(terminal, title, prefix + text);
            };
            window.Buttons.AddRange(extras);
            window.Buttons.Add(new ToolButton { Label = send, Click = () => window.Send(Commands.Typed(terminal)) });
            window.Buttons.Add(new ToolButton { Label = "CANCEL", Click = Window.Close });
            Window.Show(window);
        }

        // A button that copies a bit of text into the typed line.
        internal static ToolButton Fill(Terminal terminal, string label, string value)
        {
            return new ToolButton { Label = label, Click = () => Commands.Type(terminal, value) };
        }

        // Entries that would only run a command show the game's answer in a window instead.
        // Entries that already open a page or have a click of their own are left alone.
        internal static MenuPage InWindows(Terminal terminal, MenuPage page)
        {
            foreach (var entry in page.Entries)
            {
                var command = entry.Command;
                // Interactive Terminal API app commands are left to run as they are. The page is
                // changed in place and the same page is returned.
                if (command == null || entry.Open != null || entry.Click != null
                    || InteractiveTerminal.Registered(command) != null) continue;
                // The label is copied now, so the window gets the label the entry had when the
                // page was built.
                var title = entry.Label;
                entry.Click = () => Run(terminal, title, command);
            }
            return page;
        }
    }
}
