/*
 * Runs the defuse command as a sequence of windows. Each button sends another defuse command
 * through Commands.Ask, and Ask builds a new window from the printed reply. Each line of the reply
 * becomes story text, an answer choice, or an instruction line that is replaced by a button. A
 * reply in the middle of a question (one with a BACK to correct line) or one waiting for SUBMIT
 * gets BACK and CANCEL; any other reply gets the four home commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace ClickableTerminal
{
    /// <summary>
    /// Shows the pages of the <c>defuse</c> command as a window, with its numbered answers and
    /// its commands as buttons.
    /// </summary>
    internal static class FieldSupport
    {
        /// <summary>
        /// Matches a numbered line after its tags are stripped: "  2. Cut the wire " gives group 1
        /// "2" and group 2 "Cut the wire".
        /// </summary>
        internal static readonly Regex Choice = new Regex(@"^\s*(\d+)\.\s+(.+?)\s*$", RegexOptions.Compiled);
        private static readonly Regex Tags = new Regex(@"<[^>]+>", RegexOptions.Compiled);
        /// <summary>
        /// The label and the typed command for each button shown when the reply is not in the
        /// middle of a question.
        /// </summary>
        private static readonly string[][] Home = new[]
        {
            new[] { "START", "defuse start" },
            new[] { "STATUS", "defuse status" },
            new[] { "INSTRUCTIONS", "defuse instructions" },
            new[] { "REPORT", "defuse report" },
        };

        internal static void Show(Terminal terminal)
        {
            Ask(terminal, "defuse");
        }

        private static void Ask(Terminal terminal, string command)
        {
            List<string> lines = Commands.Ask(terminal, command).Replace("\r", "").Split('\n').ToList();
            List<KeyValuePair<string, string>> choices = new List<KeyValuePair<string, string>>();
            List<string> story = new List<string>();
            bool submittable = false;
            // Tags are stripped before every test, so coloured text still matches the plain
            // prefixes.
            bool deeper = lines.Any(line => Tags.Replace(line, "").StartsWith("BACK to correct"));

            foreach (string line in lines)
            {
                string plain = Tags.Replace(line, "");
                Match match = Choice.Match(plain);
                // Numbered lines become choices only in the middle of a question; otherwise they
                // stay in the story. The choice text itself, not its number, is both the button
                // label and what gets typed.
                if (deeper && match.Success)
                {
                    choices.Add(new KeyValuePair<string, string>(match.Groups[2].Value, match.Groups[2].Value));
                }
                else if (plain.StartsWith("BACK to correct") || plain.StartsWith("Type 3, 4") || plain.StartsWith("Type DEFUSE") || plain.StartsWith("Type SUBMIT"))
                {
                    submittable |= plain.StartsWith("Type SUBMIT");
                }
                else
                {
                    // The story keeps the original line with its tags.
                    story.Add(line);
                }
            }

            Window window = new Window { Title = "FIELD SUPPORT", Text = Window.Tidy(string.Join("\n", story), "Field Support") };
            if (choices.Count > 0)
            {
                List<ToolButton> group = window.Group("ANSWER");
                foreach (KeyValuePair<string, string> choice in choices)
                {
                    // Copied into a local so that each button's lambda types its own choice.
                    string typed = choice.Value;
                    group.Add(new ToolButton { Label = choice.Key, Click = () => Ask(terminal, typed) });
                }
            }
            if (submittable)
            {
                window.Buttons.Add(new ToolButton { Label = "SUBMIT", Click = () => Ask(terminal, "defuse submit") });
            }
            if (deeper || submittable)
            {
                window.Buttons.Add(new ToolButton { Label = "BACK", Click = () => Ask(terminal, "defuse back") });
                window.Buttons.Add(new ToolButton { Label = "CANCEL", Click = () => Ask(terminal, "defuse cancel") });
            }
            else
            {
                foreach (string[] home in Home)
                {
                    string typed = home[1];
                    window.Buttons.Add(new ToolButton { Label = home[0], Click = () => Ask(terminal, typed) });
                }
            }
            Window.Show(window);
        }
    }
}
