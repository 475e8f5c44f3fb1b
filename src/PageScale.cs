using System.Collections.Generic;
using UnityEngine;

namespace ClickableTerminal
{
    /// <summary>
    /// The text size the player chose for each window, keyed by its title; a
    /// window never resized keeps its own size or the configured one.
    /// </summary>
    internal static class PageScale
    {
        static readonly Dictionary<string, float> Chosen = new Dictionary<string, float>();

        internal static float For(MenuPage page)
        {
            float value;
            // Pages sharing a title share one chosen size; a null title is stored under "".
            if (!Chosen.TryGetValue(page.Title ?? "", out value))
            {
                value = page.Scale > 0f ? page.Scale : Settings.TextScale.Value;
            }
            return Mathf.Clamp(value, page.ScaleMin, page.ScaleMax);
        }

        internal static void Change(MenuPage page, float by)
        {
            if (page == null)
            {
                return;
            }
            Chosen[page.Title ?? ""] = Mathf.Clamp(
                Mathf.Round((For(page) + by) * 20f) / 20f, page.ScaleMin, page.ScaleMax);
        }
    }
}
