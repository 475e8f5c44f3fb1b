/*
 * Adds clickable pages for the Scrap Bank mod to the terminal: a menu of its commands, a page that
 * stores single ship items, and a rebuilt view of screens the mod prints. Claim decides whether a
 * printed screen belongs to the mod and hands its cleaned lines to Page, which turns them into
 * headers, rows and buttons that submit commands again. Storing an item goes through the mod's own
 * types found by reflection, directly on the host or by request on a client. The shared storing,
 * report and pending fields carry the outcome back to the item page through Redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using Unity.Netcode;
using UnityEngine;

namespace ClickableTerminal;

// Pages for the Scrap Bank mod: its menu, storing single items from the ship,
// and the screens it prints in answer to its commands.
internal static class ScrapBankPages {
    internal const string Guid = "GJ.ScrapBank";
    private const string ItemTitle = "STORE BY ITEM";
    /// <summary>
    /// Outcome of the last store attempt, shown once in a window by ItemPage and then cleared; null
    /// when nothing is waiting.
    /// </summary>
    private static string report;
    /// <summary>
    /// True from the start of a store until its answer arrives; while set, Store ignores clicks and
    /// item rows are drawn dim.
    /// </summary>
    private static bool storing;
    /// <summary>
    /// Terminal of the last store, used by Redraw to rebuild the item page when an answer arrives.
    /// </summary>
    private static Terminal pending;

    // "ship" and "sell" on their own are shared with other commands.
    internal static bool Owns(string key) {
        // Only the first word counts, so "sb status" is owned by way of "sb", while "ship list" is
        // not, whatever follows.
        string first = key.Split(' ')[0];
        return first is not ("ship" or "sell") && Words.Contains(first);
    }

    internal static MenuPage Menu() {
        Terminal terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
        MenuPage page = Navigator.MenuLook(terminal, new MenuPage { Title = "SCRAP BANK" });

        page.Entries.Add(new MenuEntry {
            Label = "BALANCE", Command = "bank status", Description = "The scrap money in the bank."
        });
        page.Entries.Add(new MenuEntry {
            Label = "STORE ALL", Command = "scrap all",
            Description = "Turn all the scrap in the ship into scrap money."
        });
        page.Entries.Add(new MenuEntry {
            Label = "STORE AMOUNT",
            Description = "Store scrap worth up to an amount you set.",
            Click = () => Answers.Typed(terminal, "STORE AMOUNT", "Type the value of scrap to store at most, then Enter.",
                "scrap ", "STORE", 6)
        });
        page.Entries.Add(new MenuEntry {
            Label = ItemTitle, Description = "Tick single items in the ship and store those.",
            Open = () => ItemPage(terminal)
        });
        page.Entries.Add(new MenuEntry {
            Label = "SELL QUOTA", Command = "sell quota",
            Description = "Sell scrap money to meet the quota. Only at the Company."
        });
        page.Entries.Add(new MenuEntry {
            Label = "SELL ALL", Command = "sell all", Description = "Sell all the scrap money. Only at the Company."
        });
        page.Entries.Add(new MenuEntry {
            Label = "SELL AMOUNT",
            Description = "Sell an amount of scrap money you set. Only at the Company.",
            Click = () => {
                TimeOfDay now = TimeOfDay.Instance;
                // What is still owed toward the quota, offered as a one-click fill: a quota of 300
                // with 120 met gives 180; it never goes below zero and is 0 without a TimeOfDay.
                int need = now != null ? Math.Max(0, now.profitQuota - now.quotaFulfilled) : 0;
                Answers.Typed(terminal, "SELL AMOUNT", "Type the scrap money to sell, then Enter.",
                    "sell ", "SELL", 6,
                    Answers.Fill(terminal, $"QUOTA NEEDS ${need}", need.ToString()));
            }
        });

        return Answers.InWindows(terminal, page);
    }

    // Every scrap item in the ship, each a click away from being stored; the
    // scrap you are carrying is left out, which the mod does, too.
    private static MenuPage ItemPage(Terminal terminal) {
        MenuPage page = new() {
            Title = ItemTitle,
            SortBy = column => {
                ItemState.SortBy(column);
                Navigator.Rebuild(terminal);
            }
        };
        page.Columns.Add(new Column { Header = ItemState.HeaderFor("NAME", 0) });
        page.Columns.Add(new Column { Header = ItemState.HeaderFor("VALUE", 1), Chars = 9, AlignRight = true });

        List<MenuEntry> rows = [];
        // Rows come out by name, with items of the same name from highest to lowest value, before
        // ItemState applies any column the user picked.
        foreach (GrabbableObject item in Storable().OrderBy(item => item.itemProperties.itemName)
                                                   .ThenByDescending(item => item.scrapValue)) {
            string label = item.itemProperties.itemName;
            int value = item.scrapValue;
            rows.Add(new MenuEntry {
                Label = label, Cells = ["$" + value], Keys = [label, value], Dim = storing,
                Click = () => Store(terminal, item)
            });
        }

        // A finished store's report is shown once in a window and cleared, so a later rebuild does
        // not show it again; while a store runs it waits.
        if (report != null && !storing) {
            Window.Show(new Window { Title = ItemTitle, Text = report });
            report = null;
        }

        page.Summary = storing ? "Storing..." :
                       rows.Count == 0 ? "No scrap in the ship that can be stored." :
                       "Click an item to store it.";
        page.Entries.AddRange(ItemState.Sorted(rows));
        return page;
    }

    /// <summary>
    /// Finds a type by its simple name, ignoring the namespace, among the types of the assembly the
    /// Scrap Bank plugin was loaded from; null when no type has that name.
    /// </summary>
    private static Type Find(string name) => Chainloader.PluginInfos[Guid].Instance.GetType().Assembly
                                                                                            .GetTypes()
                                                                                            .FirstOrDefault(type => type.Name == name);

    // The same test the mod uses: in the ship, scrap, and not held.
    private static List<GrabbableObject> Storable() {
        // If the mod's eligibility method cannot be found, eligible stays null and the inline test
        // below is used instead.
        MethodInfo eligible = null;
        try {
            eligible = Find("ScrapBankManager")?.GetMethod("IsEligibleShipScrap", AccessTools.all);
        } catch (Exception) {
        }

        return UnityEngine.Object.FindObjectsOfType<GrabbableObject>()
                             .Where(item => {
                                 if (item == null || item.itemProperties == null || !item.itemProperties.isScrap ||
                                     !item.isInShipRoom || item.NetworkObject == null || !item.NetworkObject.IsSpawned) {
                                     return false;
                                 }

                                 // The mod's method is invoked as static with the item as its only
                                 // argument; an exception from it leaves the item out rather than
                                 // breaking the page.
                                 try {
                                     return eligible != null
                                                ? (bool)eligible.Invoke(null, [item])
                                                : !item.isHeld && !item.isPocketed && item.scrapValue > 0;
                                 } catch (Exception) {
                                     return false;
                                 }
                             })
                             .ToList();
    }

    private static void Store(Terminal terminal, GrabbableObject item) {
        // A click while a store is running, or on an item that is no longer spawned, does nothing.
        if (storing || item == null || item.NetworkObject == null || !item.NetworkObject.IsSpawned) return;
        try {
            pending = terminal;
            if (NetworkManager.Singleton != null && NetworkManager.Singleton.IsServer) {
                Type manager = Find("ScrapBankManager");
                Type resultType = manager.GetNestedType("StoreResult", AccessTools.all);
                // The mod's callback takes its nested StoreResult type, known only at run time, so
                // an Action of that type is compiled that converts the result to object and passes
                // it to Stored.
                ParameterExpression result = Expression.Parameter(resultType);
                Delegate done = Expression.Lambda(typeof(Action<>).MakeGenericType(resultType),
                                Expression.Call(typeof(ScrapBankPages).GetMethod(nameof(Stored), AccessTools.all),
                                                Expression.Convert(result, typeof(object))), result).Compile();
                // Reflection copies ref and out parameters back into this array, so the third slot
                // is read after the call as the mod's failure message.
                object[] args = [item.NetworkObjectId, done, null];
                // Set before the call so that a callback made during BeginStoreItem, which clears
                // it in Stored, is not overwritten afterwards.
                storing = true;
                // A false return means the store did not start; the mod's message, or a default,
                // becomes the report on a single line.
                if (!(bool)manager.GetMethod("BeginStoreItem", AccessTools.all).Invoke(null, args)) {
                    storing = false;
                    report = Clean(((string)args[2] ?? "Could not store it.").Replace('\n', ' '));
                }
            } else {
                Find("NetworkBridge").GetMethod("RequestStoreItem", AccessTools.all)
                                    .Invoke(null, [item.NetworkObjectId]);
                storing = true;
                // The coroutine runs on the terminal and clears storing when the item goes away or
                // the wait runs out.
                terminal.StartCoroutine(WaitForHost(terminal, item));
            }
        } catch (Exception exception) {
            storing = false;
            // Reflection wraps exceptions thrown inside invoked methods, so the inner message is
            // reported when there is one.
            report = "Could not store: " + ((exception.InnerException ?? exception).Message);
            Plugin.Log.LogWarning("ScrapBank: " + report);
        }

        // Reached after every branch, failure included, so the page leaves its storing state.
        Redraw();
    }

    private static void Stored(object result) {
        storing = false;
        try {
            // The result's text is read as a property first and then as a field named Message; if
            // neither gives a string, the report is "Stored.".
            object message = result.GetType().GetProperty("Message", AccessTools.all)?.GetValue(result)
                             ?? result.GetType().GetField("Message", AccessTools.all)?.GetValue(result);
            report = Clean((message as string ?? "Stored.").Replace('\n', ' '));
        } catch (Exception) {
            report = "Stored.";
        }

        Redraw();
    }

    // A remote host answers a moment later; the item going away counts as
    // stored, and after six seconds the wait gives up.
    private static IEnumerator WaitForHost(Terminal terminal, GrabbableObject item) {
        // Taken before waiting, since the item may be destroyed by the time the loop ends.
        string name = item.itemProperties.itemName;
        float until = Time.unscaledTime + 6;
        // Checked once per frame; Unity's == treats a destroyed item as null, which ends the wait
        // as stored.
        while (item != null && item.NetworkObject != null && item.NetworkObject.IsSpawned && Time.unscaledTime < until)
            yield return null;
        storing = false;
        report = item == null || item.NetworkObject == null || !item.NetworkObject.IsSpawned
                     ? "Stored " + name + "."
                     : "The host has not stored " + name + ".";
        Redraw();
    }

    private static void Redraw() {
        View view = Navigator.Current;
        // Rebuilds only while the item page is on screen; otherwise the report waits for the next
        // time ItemPage is built.
        if (pending != null && view != null && view.Page != null && view.Page.Title == ItemTitle)
            Navigator.Rebuild(pending);
    }

    private static readonly Regex Tags = new("<[^>]+>", RegexOptions.Compiled);
    /// <summary>
    /// A line wrapped in equals signs, such as "=== SCRAP LIST 2/5 ===", with group 1 holding the
    /// text inside.
    /// </summary>
    internal static readonly Regex Heading = new(@"^=+\s*(.*?)\s*=+$", RegexOptions.Compiled);
    /// <summary>
    /// A trailing page count such as "2 / 5", the current page in group 1 and the last in group 2.
    /// </summary>
    private static readonly Regex Paged = new(@"(\d+)\s*/\s*(\d+)\s*$", RegexOptions.Compiled);

    /// <summary>
    /// A numbered line ending in a dollar amount, such as "3. Bottle $120", split into number, name
    /// and amount.
    /// </summary>
    internal static readonly Regex Numbered =
        new(@"^(\d+)\.\s+(.+?)\s+(\$[\d,.]+)$", RegexOptions.Compiled);

    /// <summary>
    /// A line starting with a number, a slash and a capital word, such as "1 / CONFIRM".
    /// </summary>
    internal static readonly Regex Choice = new(@"^(\d+)\s*/\s*([A-Z]+)", RegexOptions.Compiled);

    // Slashes left before a colon, an equals sign or the end of the line.
    private static readonly Regex Leftover = new(@"(\s*/\s*)+(?=\s*[:=]|\s*$)", RegexOptions.Compiled);
    private static readonly Regex Spaces = new(@"\s{2,}", RegexOptions.Compiled);

    internal static bool Claim(Terminal terminal, View view, string printed, string submitted, string back) {
        // Without the mod loaded, no screen is claimed.
        if (!Chainloader.PluginInfos.ContainsKey(Guid)) return false;

        List<string> lines = [];
        foreach (string raw in printed.Split('\n')) lines.Add(Clean(Tags.Replace(raw, "")));
        string head = lines.Find(line => line.Length > 0) ?? "";
        // Its screens start with a heading, follow one of its words, or answer
        // a number typed at one of its STORE prompts.
        string key = (submitted ?? "").Trim().ToLowerInvariant().Split(' ')[0].TrimStart('/');
        // Typing "/SB status" gives the key "sb", which is in Words; a bare number counts only
        // when the screen starts with STORE; a screen starting with "Found " is never claimed.
        if (!(head.StartsWith("===") || Words.Contains(key) || key.Length > 0 && int.TryParse(key, out _) && head.StartsWith("STORE")) ||
            head.StartsWith("Found ")) return false;
        if (lines.Exists(line => Choice.IsMatch(line) && line.Contains("CANCEL"))) {
            view.Question = true;
            // Leaving answers the mod's prompt rather than leaving it open.
            view.Leave = "cancel";
        }

        // The page is built when the view asks for it, from the lines cleaned here.
        view.Builder = () => Page(terminal, lines, back);
        return true;
    }

    private static MenuPage Page(Terminal terminal, List<string> lines, string back) {
        MenuPage page = new() { Title = "SCRAP BANK", HideHeads = true };
        page.Columns.Add(new Column());
        page.Columns.Add(new Column { Chars = 9, AlignRight = true });

        bool numbered = false;
        // Starts true so leading blank lines add no spacer, and stays true across a run of blanks,
        // so each run yields at most one spacer.
        bool split = true;
        foreach (string raw in lines) {
            Match heading = Heading.Match(raw), choice = Numbered.Match(raw), ask = Choice.Match(raw);
            if (raw.Length == 0) {
                if (!split) page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
                split = true;
            } else if (!raw.Contains("ENTER") && !raw.StartsWith("Page:")) {
                split = false;
                if (heading.Success) {
                    string what = heading.Groups[1].Value.Trim('/', ' ');
                    Match paged = Paged.Match(what);
                    // Page buttons appear only when there is more than one page: "2/5" gives PREV
                    // submitting "scrap list 1" and NEXT submitting "scrap list 3", each switched
                    // off at its end.
                    if (paged.Success && int.TryParse(paged.Groups[1].Value, out int current) &&
                        int.TryParse(paged.Groups[2].Value, out int last) && last > 1) {
                        page.Tools.Add(new ToolButton {
                            Label = "< PREV", Off = current <= 1,
                            Click = () => Commands.Submit(terminal, "scrap list " + Math.Max(1, current - 1))
                        });
                        page.Tools.Add(new ToolButton {
                            Label = "NEXT >", Off = current >= last,
                            Click = () => Commands.Submit(terminal, "scrap list " + Math.Min(last, current + 1))
                        });
                    }

                    page.Entries.Add(new MenuEntry { Label = what, IsHeader = true });
                } else if (choice.Success) {
                    string number = choice.Groups[1].Value;
                    page.Entries.Add(new MenuEntry {
                        Label = choice.Groups[2].Value.Trim(),
                        Cells = [choice.Groups[3].Value],
                        Click = () => Commands.Submit(terminal, number)
                    });
                } else if (ask.Success) {
                    string number = ask.Groups[1].Value;
                    // A screen with such choice buttons gets no back button below.
                    numbered = true;
                    page.Entries.Add(new MenuEntry {
                        Label = "[ " + ask.Groups[2].Value + " ]",
                        Click = () => Commands.Submit(terminal, number)
                    });
                } else {
                    page.Entries.Add(new MenuEntry { Label = raw });
                }
            }
        }

        if (!numbered) ResultPages.AddBack(page, terminal, back);
        return page;
    }

    // Characters outside ASCII become spaces, leftover slashes go, and short
    // runs of spaces shrink to one.
    internal static string Clean(string line) {
        // Example: "Total  /  : $5" keeps its ASCII characters, loses the slash before the colon
        // and becomes "Total: $5".
        StringBuilder characters = new(line.Length);
        foreach (char character in line) characters.Append(character < 128 ? character : ' ');
        string label = Leftover.Replace(characters.ToString(), "");
        // Runs of two or three whitespace characters become one space, runs of four or more are
        // kept, and the ends are trimmed.
        return Spaces.Replace(label, match => match.Value.Length > 3 ? match.Value : " ").Trim();
    }

    /// <summary>
    /// First words of the mod's commands; Claim tests the typed word against all of them, Owns
    /// against all but ship and sell.
    /// </summary>
    private static readonly HashSet<string> Words = ["bank", "sb", "scrapbank", "scrap", "ship", "sell",
                                                     "scrapstore", "scrapsell", "scrapmoney", "banksell"];

    // The item page keeps its own sort order.
    private static readonly PageState ItemState = new();
}
