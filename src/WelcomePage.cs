/*
 * Builds the greeting page as a plain list of menu entries, one per line of text. Header entries
 * with empty labels act as blank spacers between paragraphs, and a fresh page is made on each
 * call.
 */
using System;

namespace ClickableTerminal
{
    // The card shown on entry, in the manner of the game's own greeting, ending with the way in.
    internal static class WelcomePage
    {
        internal static MenuPage Build()
        {
            var page = new MenuPage { Title = "FORTUNE-9 OS" };
            Line(page, "Welcome to the FORTUNE-9 OS");
            Line(page, "        Courtesy of the Company");
            Space(page);
            // Read from the local clock each time Build runs; DayOfWeek prints its enum name, for
            // example "Happy Friday."
            Line(page, "Happy " + DateTime.Now.DayOfWeek + ".");
            Space(page);
            Line(page, "NOTICE: this terminal has been fitted");
            Line(page, "with a pointing device.");
            Space(page);
            Line(page, "Point at anything on screen and click it,");
            Line(page, "or type your commands as you always have.");
            Space(page);
            Line(page, "Type \"Help\" or press CONTINUE to begin.");
            return page;
        }

        private static void Line(MenuPage page, string text)
        {
            page.Entries.Add(new MenuEntry { Label = text });
        }

        private static void Space(MenuPage page)
        {
            page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
        }
    }
}
