/*
 * Turns the contracts that another mod gives out per moon, read through a static API found by name
 * at runtime, into terminal screens. Claim recognises the printed answer to the contracts command
 * and swaps in a page that is built later. Page lists one row for each moon that For resolves to a
 * contract, and each row opens ShowWindow. For limits the API's refresh call through Refresh, and
 * every question to the API goes through Call, which turns any failure into null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace ClickableTerminal
{
    /// <summary>
    /// Reads the contracts another mod gives out for each moon, and shows them as a page of
    /// moons and a window for each contract.
    /// </summary>
    internal static class Contracts
    {
        /// <summary>
        /// Tint for contract names and titles, applied through Tinted.
        /// </summary>
        private const string Colour = "#00D7E6";

        /// <summary>
        /// One moon's contract as read from the API. Name is always set, Short and Title fall back
        /// to it, and the other fields may be null.
        /// </summary>
        internal class Contract
        {
            internal string Name;
            internal string Short;
            internal string Title;
            internal string Briefing;
            internal string Description;
            internal string Art;
        }

        /// <summary>
        /// The API type, resolved on the first read of Available. The looked flag keeps a failed
        /// lookup from being repeated, so api stays null for the rest of the run if the type is
        /// absent.
        /// </summary>
        private static Type api;
        private static bool looked;

        internal static bool Available
        {
            get
            {
                if (!looked)
                {
                    looked = true;
                    api = Reflect.Find("Y4NGZCompany.Contracts._Shared.MoonContractApi");
                }
                return api != null;
            }
        }

        /// <summary>
        /// Starts far in the past so that the very first Refresh always goes through.
        /// </summary>
        private static float refreshed = -100f;

        private static void Refresh()
        {
            // At most one refresh per second of unscaled time: a call at 10.4 after one at 10.0
            // returns here, and a call at 11.0 runs.
            if (Time.unscaledTime - refreshed < 1f)
            {
                return;
            }
            refreshed = Time.unscaledTime;
            // The string argument makes Call look for an overload that takes a string.
            Call("RefreshAssignments", "ClickableTerminal moons page");
        }

        internal static Contract For(SelectableLevel level)
        {
            // A missing API, a null level and the company building all give null, so callers treat
            // null as "no contract".
            if (!Available || level == null || level.sceneName == "CompanyBuilding")
            {
                return null;
            }
            // Refreshed before the reads, so the names below come from current assignments, within
            // the one-second limit.
            Refresh();
            int id = level.levelID;
            // An empty or missing display name means the moon has no contract, and the other
            // getters are not asked.
            string name = Call("GetDisplayNameForLevelId", id);
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            // For example, a display name with no title gives a Title that is the name in upper
            // case.
            return new Contract
            {
                Name = name,
                Short = Call("GetShortNameForLevelId", id) ?? name,
                Title = Call("GetTitleForLevelId", id) ?? name.ToUpperInvariant(),
                Briefing = Call("GetBriefingForLevelId", id),
                Description = Call("GetGameplayDescriptionForLevelId", id),
                Art = Call("GetArtForLevelId", id),
            };
        }

        internal static string Tinted(string text)
        {
            return Tint.Mod(text, Colour);
        }

        internal static void ShowWindow(SelectableLevel level)
        {
            Contract contract = For(level);
            if (contract == null)
            {
                return;
            }
            // The body holds whichever parts the API gave, in the order briefing, what-to-do, map,
            // and then the fixed quota note, with blank lines between them.
            StringBuilder body = new StringBuilder();
            if (!string.IsNullOrEmpty(contract.Briefing))
            {
                body.Append(contract.Briefing).Append("\n\n");
            }
            if (!string.IsNullOrEmpty(contract.Description))
            {
                body.Append("<alpha=#99>WHAT TO DO<alpha=#FF>\n").Append(contract.Description).Append("\n\n");
            }
            if (!string.IsNullOrEmpty(contract.Art))
            {
                // The maps are drawn in a monospace font, with every '<' kept from being read as a tag.
                body.Append("<mspace=0.6em>").Append(contract.Art.Replace("<", "<noparse><</noparse>")).Append("</mspace>\n\n");
            }
            body.Append("<alpha=#99>Done, it lowers the quota. Failed, it raises it, by the moon's risk.<alpha=#FF>");
            // The title joins the tinted contract title with the moon's name in capitals.
            Window.Show(new Window
            {
                Title = "CONTRACT: " + Tinted(contract.Title) + " - " + MoonsPage.NameOf(level).ToUpperInvariant(),
                Text = body.ToString(),
            });
        }

        /// <summary>
        /// The moons still offering a job, each one a window with the contract and how to do it.
        /// </summary>
        internal static MenuPage Page(Terminal terminal)
        {
            MenuPage page = new MenuPage { Title = "CONTRACTS", Subtitle = "Done lowers the quota, failed raises it" };
            page.Columns.Add(new Column { Header = "MOON" });
            page.Columns.Add(new Column { Header = "RISK", Chars = 6, MaxChars = 9 });
            page.Columns.Add(new Column { Header = "CONTRACT", Chars = 14 });

            // Null catalogue entries are skipped before For is called, and moons with no contract
            // get no row, so the page can end up empty.
            foreach (SelectableLevel each in terminal.moonsCatalogueList.Where(level => level != null))
            {
                Contract contract = For(each);
                if (contract == null)
                {
                    continue;
                }
                page.Entries.Add(new MenuEntry
                {
                    Label = MoonsPage.NameOf(each),
                    Cells = new[] { string.IsNullOrEmpty(each.riskLevel) ? "-" : each.riskLevel, Tinted(contract.Name) },
                    Click = () => ShowWindow(each),
                });
            }
            if (page.Entries.Count == 0)
            {
                page.Summary = "No contracts are given out right now.";
            }
            return page;
        }

        /// <summary>
        /// Takes over the printed answer to <c>contracts</c>, showing it as a page instead.
        /// </summary>
        internal static bool Claim(Terminal terminal, View view, string printed)
        {
            if (!Available)
            {
                return false;
            }
            // Carriage returns are dropped and blank lines removed, so only trimmed lines of text
            // are tested.
            List<string> lines = printed.Replace("\r", "").Split('\n').Select(line => line.Trim()).Where(line => line.Length > 0).ToList();
            // The answer is claimed only when the first line is the CONTRACTS heading and every
            // later line is a contract line or the no-contracts line. A heading with nothing under
            // it also passes, because All is true for an empty sequence.
            if (lines.Count == 0 || lines[0] != "CONTRACTS" || !lines.Skip(1).All(line => line.StartsWith("Contract:") || line.StartsWith("No moon contracts")))
            {
                return false;
            }
            // The page is built when the view asks for it, not here.
            view.Builder = () => Page(terminal);
            return true;
        }

        private static string Call(string method, object argument)
        {
            try
            {
                // The overload is chosen by the argument's runtime type, so an int id finds a
                // method taking int and a string finds one taking string. If no method matches,
                // the result is null and no exception is thrown.
                MethodInfo call = api.GetMethod(method, BindingFlags.Public | BindingFlags.Static, null, new[] { argument.GetType() }, null);
                return call?.Invoke(null, new[] { argument }) as string;
            }
            catch (Exception exception)
            {
                // Reflection wraps the API's own exceptions, so the inner exception carries the
                // useful message.
                Plugin.WarnOnce("Contracted's " + method + " could not be asked: " + (exception.InnerException ?? exception).Message);
                return null;
            }
        }
    }
}
