using System;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal
{
    internal static class Commands
    {
        // Lower case, only letters, digits and single spaces between words, no matter how the text is spaced
        internal static string Normalize(string text)
        {
            var builder = new StringBuilder(text.Length);
            var space = false;
            foreach (var ch in text)
            {
                if (char.IsLetterOrDigit(ch))
                {
                    if (space && builder.Length > 0)
                        builder.Append(' ');
                    space = false;
                    builder.Append(char.ToLowerInvariant(ch));
                }
                else if (char.IsWhiteSpace(ch))
                {
                    space = true;
                }
            }
            return builder.ToString();
        }

        // True while Submit below is running its own command
        internal static bool Submitting { get; private set; }

        // Puts the command on the input line and submits it, as the keyboard's Enter would
        internal static void Submit(Terminal terminal, string command)
        {
            Type(terminal, command);
            // The flag is cleared in finally, so an exception thrown from OnSubmit cannot leave it
            // stuck on.
            Submitting = true;
            try
            {
                terminal.OnSubmit();
            }
            finally
            {
                Submitting = false;
            }
        }

        // Replaces what is typed on the input line with `typed`
        internal static void Type(Terminal terminal, string typed)
        {
            TMP_InputField field = terminal.screenText;
            // textAdded counts the typed characters at the end of the screen. With "ABC>hi" and
            // textAdded 2, the base is "ABC>". Max keeps a textAdded longer than the text from
            // throwing.
            var basePart = field.text.Substring(0, Mathf.Max(0, field.text.Length - terminal.textAdded));
            terminal.modifyingText = true;
            field.text = basePart + typed;
            terminal.modifyingText = false;
            terminal.currentText = field.text;
            terminal.textAdded = typed.Length;
        }

        // Shows a node's screen by hand, post-processed as the game does, with nothing typed after it
        internal static void ShowOnly(Terminal terminal, TerminalNode node)
        {
            var text = "\n\n\n" + node.displayText;
            // If TextPostProcess throws, the screen still shows the unprocessed displayText.
            try { text = terminal.TextPostProcess(text, node); } catch (Exception) { }
            terminal.modifyingText = true;
            terminal.screenText.text = text;
            terminal.modifyingText = false;
            terminal.currentText = terminal.screenText.text;
            terminal.textAdded = 0;
        }

        // A node's own screen as a menu page shows it: post-processed, the blank lines around it dropped
        internal static string PageText(Terminal terminal, TerminalNode node)
        {
            var text = node.displayText ?? "";
            try { text = terminal.TextPostProcess(text, node); } catch (Exception) { }
            // Only newlines, carriage returns and spaces are trimmed; tabs stay.
            return text.Trim('\n', '\r', ' ');
        }

        // Runs one or more complete commands the way the keyboard would, quietly, and returns the text they left on the
        // screen. When another mod failed while they ran and the node did not change, says so instead
        internal static string Ask(Terminal terminal, params string[] commands)
        {
            Plugin.Debug(string.Concat("Runs in the background: ", string.Join(", ", commands)));
            var node = terminal.currentNode;
            // This is read before the commands run, since they overwrite the screen it is restored
            // from.
            var before = Shown(terminal);
            // All commands share one run, so a throw in one skips those after it.
            var completed = Run(terminal, () => { foreach (var command in commands) Submit(terminal, command); });
            var took = TakeScreen(terminal, before);
            // A failed run that still moved to another node is treated as done, and its screen is
            // returned.
            if (!completed && terminal.currentNode == node)
                return "[Another mod failed while this command ran, so it did nothing. The BepInEx log has its error.]";
            return took;
        }

        // Confirms a purchase node at the given amount, the same way as Ask
        internal static string Act(Terminal terminal, TerminalNode confirmed, int amount)
        {
            terminal.playerDefinedAmount = amount;
            var before = Shown(terminal);
            Run(terminal, () => terminal.LoadNewNodeIfAffordable(confirmed));
            return TakeScreen(terminal, before);
        }

        // Runs the game's work quietly. A terminal image the work turned on, which no persistent image needs, is turned off
        // again. Returns whether the work ran to the end
        private static bool Run(Terminal terminal, Action work)
        {
            var image = terminal.terminalImage;
            var wasOn = image != null && image.enabled;
            try
            {
                Navigator.Quietly(work);
                return true;
            }
            catch (Exception exception)
            {
                Plugin.WarnOnce("Another mod failed in its own patch while the terminal ran a command (not ours to fix): " + exception);
                return false;
            }
            finally
            {
                // Only an image this run switched on is switched off again. An image already on,
                // or one a persistent image needs, is left as it is.
                if (!wasOn && image != null && image.enabled && terminal.displayingPersistentImage == null)
                {
                    image.enabled = false;
                    if (terminal.terminalImageMask != null)
                        terminal.terminalImageMask.enabled = false;
                }
            }
        }

        // The screen without what is typed on the input line; clamped, so a screen shortened since cannot throw
        private static string Shown(Terminal terminal)
        {
            var text = terminal.screenText.text;
            // With text of length 10 and textAdded 15, the cut is clamped to 0 and the result is
            // empty.
            return text.Substring(0, Mathf.Clamp(text.Length - terminal.textAdded, 0, text.Length));
        }

        // What the commands left on the screen, trimmed. The screen goes back to what it was before, unless an interactive
        // terminal is running, which keeps what it drew
        private static string TakeScreen(Terminal terminal, string before)
        {
            var took = terminal.screenText.text.Trim('\n', '\r', ' ');
            var screen = InteractiveTerminal.Running() ? terminal.screenText.text : before;
            terminal.modifyingText = true;
            terminal.screenText.text = screen;
            terminal.modifyingText = false;
            terminal.currentText = screen;
            // Whichever screen is kept, nothing counts as typed on the input line afterwards.
            terminal.textAdded = 0;
            return took;
        }

        // What is typed on the input line
        internal static string Typed(Terminal terminal)
        {
            var text = terminal.screenText.text;
            // With "ABC>hi" and textAdded 2, this returns "hi".
            return text.Substring(Mathf.Clamp(text.Length - terminal.textAdded, 0, text.Length));
        }
    }
}
