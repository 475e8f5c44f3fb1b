/*
 * Builds clickable terminal pages for the SellMyScrap mod. A top menu submits the mod's sell and
 * view commands, spelled with dashes when ScrapBank is loaded. An item page lists ship scrap
 * grouped by kind and sells a whole kind by calling into the mod through reflection, falling back
 * to the typed command. Claim reads text the mod has printed and sets the view's Builder to one of
 * three parsers (catalogue, sale confirmation, scrap list), which share the regexes at the end.
 * Static state is shared between these paths. report overrides the item page summary until Refresh
 * clears it. Two PageState objects keep each page's sort column across rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;

namespace ClickableTerminal;

static class SellMyScrapPages
{
    /// <summary>
    /// Key looked up in Chainloader.PluginInfos; Sell also uses it to reach the mod's assembly, and
    /// Claim declines all text when it is absent.
    /// </summary>
    const string Guid = "com.github.zehsteam.SellMyScrap";
    private const string ItemTitle = "SELL ITEM";
    /// <summary>
    /// Message shown in place of the item page summary after a click. SellNow sets it, the
    /// typed-command fallback clears it, and Refresh clears it when its loop ends.
    /// </summary>
    private static string report;

    // With ScrapBank installed the sell commands are spelled with a dash.
    private static string Spelled(string command, string dashed)
    {
        if (!Chainloader.PluginInfos.ContainsKey(ScrapBankPages.Guid))
        {
            return command;
        }

        return dashed;
    }

    internal static MenuPage Menu()
    {
        var terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
        var menu = Navigator.MenuLook(terminal, new MenuPage { Title = "SELL MY SCRAP" });

        menu.Entries.Add(new MenuEntry
        {
            Label = "SELL QUOTA",
            Command = Spelled("sell quota", "sell-quota"),
            Description = "Sell just enough to meet the quota.",
        });
        menu.Entries.Add(new MenuEntry
        {
            Label = "SELL ALL",
            Command = Spelled("sell all", "sell-all"),
            Description = "Sell all the scrap on the ship.",
        });
        // Has no Command, so it does nothing by itself; its Click opens the typed amount window.
        menu.Entries.Add(new MenuEntry
        {
            Label = "SELL AMOUNT",
            Description = "Sell scrap worth an amount you set.",
            Click = () => AmountWindow(terminal),
        });
        // ItemPage is called through Open, so the rows are counted from the ship's scrap at that
        // moment rather than when the menu was built.
        menu.Entries.Add(new MenuEntry
        {
            Label = ItemTitle,
            Description = "Pick a kind of scrap and sell every one of it.",
            Open = () => ItemPage(terminal),
        });
        menu.Entries.Add(new MenuEntry
        {
            Label = "SELL LIST",
            Command = Spelled("sell list", "sell-list"),
            Description = "Sell what is on the mod's sell list.",
        });
        menu.Entries.Add(new MenuEntry
        {
            Label = "VIEW SCRAP",
            Command = "view scrap",
            Description = "The scrap on the ship and what it is worth.",
        });
        menu.Entries.Add(new MenuEntry
        {
            Label = "VIEW ALL SCRAP",
            Command = "view all scrap",
            Description = "Every kind of scrap there is in the game.",
        });
        menu.Entries.Add(new MenuEntry
        {
            Label = "VIEW OVERTIME",
            Command = "view overtime",
            Description = "The overtime bonus as it stands.",
        });
        menu.Entries.Add(new MenuEntry
        {
            Label = "ABOUT",
            Command = Spelled("sell", "sell-help"),
            Description = "The mod's own list of its commands.",
        });

        // Runs before the wrapping loop below, so any Click that InWindows sets on an entry gets
        // wrapped with LetGo as well.
        Answers.InWindows(terminal, menu);

        // A click lets go of any command the mod is still waiting to have confirmed.
        foreach (var entry in menu.Entries)
        {
            // The old delegate is copied to a local first. The new lambda then calls it rather
            // than reading entry.Click, which by then is the wrapper itself and would call itself
            // endlessly.
            var click = entry.Click;
            if (click != null)
            {
                entry.Click = () =>
                {
                    LetGo();
                    click();
                };
            }
        }

        // Set after the loop, so this Click is not wrapped a second time and calls LetGo itself.
        // It replaces whatever Click the entry had, including one from InWindows.
        menu.Entries.First(entry => entry.Label == "VIEW ALL SCRAP").Click = () =>
        {
            LetGo();
            AllScrap(terminal, "view all scrap");
        };
        return menu;
    }

    private static void LetGo()
    {
        try
        {
            // Every step is null-conditional, so if the type or the field cannot be found nothing
            // is written. SetValue with a null target writes the static field, here to null.
            Reflect.Find("com.github.zehsteam.SellMyScrap.Commands.CommandManager")
                ?.GetField("AwaitingConfirmationCommand", AccessTools.all)
                ?.SetValue(null, null);
        }
        catch (Exception e)
        {
            Plugin.WarnOnce("SellMyScrap: could not let go of its waiting command: " + e.Message);
        }
    }

    private static void AllScrap(Terminal terminal, string command)
    {
        var printed = Commands.Ask(terminal, new[] { command });
        // Text from that phrase on is dropped. An index of -1 (not found) or 0 keeps the whole
        // output, because only end > 0 cuts.
        var end = printed.IndexOf("The following commands are available", StringComparison.OrdinalIgnoreCase);
        // PREV and NEXT send the mod's paging commands and show a new window with the result.
        // Closing runs LetGo, so the mod stops waiting for paging input once the window goes.
        Window.Show(new Window
        {
            Title = "ALL SCRAP",
            Text = Window.Tidy(end > 0 ? printed.Substring(0, end) : printed, ""),
            Closing = LetGo,
            Buttons =
            {
                new ToolButton { Label = "PREV", Click = () => AllScrap(terminal, "prev") },
                new ToolButton { Label = "NEXT", Click = () => AllScrap(terminal, "next") },
                new ToolButton { Label = "CLOSE", Click = Window.Close },
            },
        });
    }

    private static void AmountWindow(Terminal terminal)
    {
        var time = TimeOfDay.Instance;
        // Amount still owed, never below zero. For example, quota 300 with 120 fulfilled gives
        // 180, while 350 fulfilled gives 0. With no TimeOfDay instance it is 0.
        var needed = time != null ? Math.Max(0, time.profitQuota - time.quotaFulfilled) : 0;
        // The Fill button offers the amount owed, e.g. label "QUOTA NEEDS $180" with text "180",
        // after the "sell " or "sell-amount " prefix.
        Answers.Typed(terminal, "SELL AMOUNT", "Type the value of scrap to sell, then Enter.",
            Spelled("sell ", "sell-amount "), "SELL", 6,
            new[] { Answers.Fill(terminal, $"QUOTA NEEDS ${needed}", needed.ToString()) });
    }

    private static MenuPage ItemPage(Terminal terminal)
    {
        var page = new MenuPage
        {
            Title = ItemTitle,
            SortBy = column =>
            {
                ItemState.SortBy(column);
                Navigator.Rebuild(terminal);
            },
        };

        page.Columns.Add(new Column { Header = ItemState.HeaderFor("NAME", 0) });
        page.Columns.Add(new Column { Header = ItemState.HeaderFor("COUNT", 1), Chars = 5, AlignRight = true });
        page.Columns.Add(new Column { Header = ItemState.HeaderFor("VALUE", 2), Chars = 9, AlignRight = true });

        // Only scrap lying in the ship room counts; items held or pocketed are left out. Kinds are
        // keyed by itemName and ordered by it.
        var groups = UnityEngine.Object.FindObjectsOfType<GrabbableObject>()
            .Where(item => item != null &&
                           item.itemProperties != null &&
                           item.itemProperties.isScrap &&
                           item.isInShipRoom &&
                           !item.isHeld &&
                           !item.isPocketed)
            .GroupBy(item => item.itemProperties.itemName)
            .OrderBy(kind => kind.Key);

        var rows = new List<MenuEntry>();
        foreach (var kind in groups)
        {
            var name = kind.Key;
            var count = kind.Count();
            // Totals the kind's scrapValue. For example, three pieces worth 40, 55 and 60 make
            // cells "x3" and "$155".
            var value = kind.Sum(item => item.scrapValue);
            // Keys hold the raw name, count and value in the same order as the three columns, so
            // sorting by COUNT or VALUE is numeric. The Click captures this build's numbers for
            // the report text.
            rows.Add(new MenuEntry
            {
                Label = name,
                Cells = new[] { "x" + count, "$" + value },
                Keys = new IComparable[] { name, count, value },
                Click = () => SellNow(terminal, name, count, value),
            });
        }

        // report, when set, wins over both default summaries.
        page.Summary = report ?? (rows.Count == 0
            ? "No scrap in the ship."
            : "Click a kind to sell all of it.");
        page.Entries.AddRange(ItemState.Sorted(rows));
        return page;

        // Held scrap is yours until Put down, so it is not on offer until then - neither
        // as a row to click nor as something SELL ITEM will name.
    }

    private static void SellNow(Terminal terminal, string name, int count, int value)
    {
        // Sell returning true means the request was handled, either sold or refused with a
        // message. Only false (reflection failed) falls through to the typed "sell item" command,
        // after the current view is dropped.
        if (Sell(terminal, name, out var refused))
        {
            // A refusal message replaces the success line, e.g. "Selling Large axle x2  ($88)".
            report = refused ?? $"Selling {name} x{count}  (${value})";
            Navigator.Rebuild(terminal);
            terminal.StartCoroutine(Refresh(terminal));
            return;
        }

        report = null;
        Navigator.DropCurrent();
        Commands.Submit(terminal, Spelled("sell item ", "sell-item ") + name);
    }

    private static System.Collections.IEnumerator Refresh(Terminal terminal)
    {
        // Rebuilds the page up to 16 times at 0.5 s real time each, about 8 s in all. Real time
        // keeps it ticking even if Time.timeScale changes. It stops early once the current view is
        // no longer the SELL ITEM page.
        for (int i = 0; i < 16; i++)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            var view = Navigator.Current;
            if (view == null || view.Page == null || view.Page.Title != ItemTitle)
            {
                break;
            }

            Navigator.Rebuild(terminal);
        }
        // The sale is done: the page goes back to its own summary.
        report = null;
    }

    /// <summary>
    /// Drives the mod's own sell flow by reflection. Any missing type throws (GetType with true),
    /// and a missing member ends in a null dereference. Both land in the catch and make the method
    /// return false.
    /// </summary>
    private static bool Sell(Terminal terminal, string name, out string refused)
    {
        refused = null;

        try
        {
            var assembly = Chainloader.PluginInfos[Guid].Instance.GetType().Assembly;
            var open = AccessTools.all;
            var helpers = assembly.GetType("com.github.zehsteam.SellMyScrap.Helpers.ScrapHelper", true);
            var sales = assembly.GetType("com.github.zehsteam.SellMyScrap.Managers.SellManager", true);
            var command = assembly.GetType("com.github.zehsteam.SellMyScrap.Commands.SellCommand", true);
            var item = assembly.GetType("com.github.zehsteam.SellMyScrap.Objects.ItemData", true);
            var kind = assembly.GetType("com.github.zehsteam.SellMyScrap.Data.SellType", true);
            var status = assembly.GetType("com.github.zehsteam.SellMyScrap.Data.ConfirmationStatus", true);

            // CanUseCommand's out parameter comes back through this one-slot argument array, which
            // reflection fills after the call.
            var refusal = new object[1];
            var allowed = command.GetMethod("CanUseCommand", open).Invoke(null, refusal);
            if (!(bool)allowed)
            {
                var node = refusal[0] as TerminalNode;
                // Returns true on a refusal so SellNow shows the message instead of retrying with
                // the typed command. The node's trimmed text is used when there is one.
                refused = node != null ? (node.displayText ?? "").Trim() : "Cannot sell here.";
                return true;
            }

            var found = (System.Collections.IList)helpers.GetMethod("GetAllScrapByItemNames", open)
                .Invoke(null, new object[] { new[] { name }, false, false, false });

            // A new list of the same runtime type as the lookup result, so it can be passed where
            // the mod expects that list type.
            var chosen = (System.Collections.IList)Activator.CreateInstance(found.GetType());
            var named = item.GetProperty("ItemName", open);
            foreach (var scrap in found)
            {
                // Only entries whose ItemName equals the clicked name exactly (ordinal ==) are
                // sold.
                if ((string)named.GetValue(scrap) == name)
                {
                    chosen.Add(scrap);
                }
            }

            if (chosen.Count == 0)
            {
                refused = "Nothing of that kind left to sell.";
                return true;
            }

            var sale = sales.GetMethod("SetScrapToSell", open).Invoke(null, new object[] { chosen });
            var worth = (int)sale.GetType().GetProperty("TotalScrapValue", open).GetValue(sale);

            sales.GetMethod("CreateSellRequest", open).Invoke(null,
                new[]
                {
                    Enum.Parse(kind, "Item"), worth, worth,
                    Enum.Parse(status, "AwaitingConfirmation"), -2, -1,
                });
            // Confirms straight away, so the mod shows no CONFIRM or DENY prompt for this sale.
            sales.GetMethod("ConfirmSellRequest", open).Invoke(null, null);
            return true;
        }
        catch (Exception e)
        {
            Plugin.Log.LogWarning("SellMyScrap: could not sell from the list, using the mod's command instead: "
                                 + (e.InnerException ?? e).Message);
            return false;
        }
    }

    // Catalogue and sale screens.
    internal static bool Claim(Terminal terminal, View view, string printed, string back)
    {
        // Without the mod loaded, no printed text is claimed.
        if (!Chainloader.PluginInfos.ContainsKey(Guid))
        {
            return false;
        }

        // Tags are stripped and each line trimmed before any matching. The head, which decides the
        // page, is the first non-empty line.
        var lines = new List<string>();
        foreach (var raw in printed.Split('\n'))
        {
            lines.Add(Tags.Replace(raw, "").Trim());
        }

        var head = lines.Find(line => line.Length > 0) ?? "";
        if (Catalogue.IsMatch(head))
        {
            view.Question = true;
            view.Leave = "exit";
            view.Builder = () => AllScrap(terminal, lines);
            return true;
        }

        if (!Found.IsMatch(head))
        {
            return false;
        }

        // The confirmation phrase is searched in the whole raw output, not just the head. A prompt
        // builds the Sale page with "deny" as the leave command; a plain listing builds the Scrap
        // page.
        if (Asks.IsMatch(printed))
        {
            view.Question = true;
            view.Leave = "deny";
            view.Builder = () => Sale(terminal, lines);
        }
        else
        {
            view.Builder = () => Scrap(terminal, lines, back);
        }

        return true;
    }

    private static MenuPage Sale(Terminal terminal, List<string> lines)
    {
        // Three columns: label, a 4-char count and a 9-char value. Fact puts its value in the last
        // column; Row fills both.
        var page = new MenuPage { Title = "SELL", HideHeads = true };
        page.Columns.Add(new Column());
        page.Columns.Add(new Column { Chars = 4, AlignRight = true });
        page.Columns.Add(new Column { Chars = 9, AlignRight = true });

        var items = new List<MenuEntry>();
        Space(page);
        foreach (var line in lines)
        {
            var found = Found.Match(line);
            var quota = Quota.Match(line);
            var overtime = Overtime.Match(line);
            var rate = Rate.Match(line);
            var item = Item.Match(line);
            // Lines are tested in this order and each uses at most one branch. For example, "Found
            // 3 items with a total value of $250" becomes a big "Sell 3 items" entry plus "You
            // receive $250"; "Found 1 item ..." gives "Sell 1 item".
            if (found.Success)
            {
                page.Entries.Add(new MenuEntry
                {
                    Label = found.Groups[1].Value == "1" ? "Sell 1 item" : "Sell " + found.Groups[1].Value + " items",
                    Big = true,
                });
                Fact(page, "You receive", "$" + found.Groups[2].Value);
            }
            else if (quota.Success)
            {
                Fact(page, "Quota", quota.Groups[1].Value);
                if (quota.Groups[2].Success)
                {
                    Fact(page, "Still needed", quota.Groups[2].Value);
                }
            }
            else if (overtime.Success)
            {
                Fact(page, "Overtime bonus", overtime.Groups[1].Value);
            }
            else if (rate.Success)
            {
                Fact(page, "The Company is buying at", rate.Groups[1].Value + "%");
            }
            else if (item.Success)
            {
                items.Add(Row(item));
            }
        }

        // Item rows are held back and appended under an ITEMS header after all the facts, whatever
        // their order in the text.
        if (items.Count > 0)
        {
            Space(page);
            page.Entries.Add(new MenuEntry { Label = "ITEMS", IsHeader = true });
            page.Entries.AddRange(items);
        }

        Space(page);
        // CONFIRM submits the mod's "confirm" command; DENY only navigates back.
        page.Entries.Add(new MenuEntry { Label = "[ CONFIRM ]", Command = "confirm" });
        page.Entries.Add(new MenuEntry
        {
            Label = "[ DENY ]",
            Click = () => Navigator.Back(terminal),
        });
        return page;
    }

    private static MenuPage Scrap(Terminal terminal, List<string> lines, string back)
    {
        var page = new MenuPage
        {
            Title = "SCRAP ON THE SHIP",
            SortBy = column =>
            {
                State.SortBy(column);
                Navigator.Rebuild(terminal);
            },
        };

        page.Columns.Add(new Column { Header = State.HeaderFor("NAME", 0) });
        page.Columns.Add(new Column { Header = State.HeaderFor("COUNT", 1), Chars = 5, AlignRight = true });
        page.Columns.Add(new Column { Header = State.HeaderFor("VALUE", 2), Chars = 9, AlignRight = true });

        var rows = new List<MenuEntry>();
        foreach (var line in lines)
        {
            var found = Found.Match(line);
            var item = Item.Match(line);
            if (found.Success)
            {
                // The summary comes from the Found line, e.g. "3 items worth $250". If several
                // lines match, the last one wins.
                page.Summary = found.Groups[1].Value + " items worth $" + found.Groups[2].Value;
            }
            else if (item.Success)
            {
                rows.Add(Row(item));
            }
        }

        // Rows are ordered by State, which is kept apart from ItemState, so each page remembers
        // its own sort.
        page.Entries.AddRange(State.Sorted(rows));
        ResultPages.AddBack(page, terminal, back);
        return page;
    }

    private static MenuPage AllScrap(Terminal terminal, List<string> lines)
    {
        var page = new MenuPage { Title = "ALL SCRAP", HideHeads = true };
        page.Columns.Add(new Column());
        page.Columns.Add(new Column { Chars = 24 });

        // The defaults apply when no heading is seen. int.TryParse sets the value to 0 when a
        // group does not parse.
        var current = 1;
        var pages = 1;
        // Entries are read only between the catalogue heading and the "The following commands"
        // line, so text outside that block is not listed.
        var listing = false;
        foreach (var line in lines)
        {
            var heading = Catalogue.Match(line);
            if (heading.Success)
            {
                int.TryParse(heading.Groups[2].Value, out current);
                int.TryParse(heading.Groups[3].Value, out pages);
                page.Summary = $"{heading.Groups[1].Value} kinds of scrap in the game  -  page {current} / {pages}";
                listing = true;
            }
            else if (line.StartsWith("The following commands"))
            {
                listing = false;
            }
            else if (line.StartsWith("Error:"))
            {
                page.Summary = line;
            }
            else if (listing && line.Length > 0)
            {
                // Columns in a listing line are split on runs of two or more whitespace
                // characters. The first part is the label and the second is the cell; any further
                // parts are dropped.
                var parts = Gap.Split(line);
                page.Entries.Add(new MenuEntry
                {
                    Label = parts[0],
                    Cells = new[] { parts.Length > 1 ? parts[1] : "" },
                });
            }
        }

        // PREV is disabled on page 1 or below, and NEXT on the last page or beyond.
        page.Tools.Add(new ToolButton
        {
            Label = "< PREV",
            Off = current <= 1,
            Click = () => Commands.Submit(terminal, "prev"),
        });
        page.Tools.Add(new ToolButton
        {
            Label = "NEXT >",
            Off = current >= pages,
            Click = () => Commands.Submit(terminal, "next"),
        });
        page.Tools.Add(new ToolButton
        {
            Label = "EXIT",
            Click = () => Navigator.Back(terminal),
        });

        Space(page);
        // Prefill rather than Command: it places "page " for the player to finish with a number.
        page.Entries.Add(new MenuEntry { Label = "[ GO TO PAGE... ]", Prefill = "page " });
        page.Entries.Add(new MenuEntry
        {
            Label = "[ EXIT ]",
            Click = () => Navigator.Back(terminal),
        });
        return page;
    }

    /// <summary>
    /// Groups are name, count, "$value" and an optional "(word)". For example, "Large axle (x2):
    /// $88" gives label "Large axle", cells "x2" and "$88", and sort value 88. The "(word)" suffix,
    /// when present, is appended to the label.
    /// </summary>
    private static MenuEntry Row(Match item)
    {
        var name = item.Groups[1].Value.Trim();
        var count = int.Parse(item.Groups[2].Value);
        // The "$" is removed before parsing, so "$-12" sorts as -12. If parsing fails, value stays
        // 0.
        _ = int.TryParse(item.Groups[3].Value.TrimStart('$'), out var value);

        if (item.Groups[4].Success)
        {
            name += " " + item.Groups[4].Value;
        }

        return new MenuEntry
        {
            Label = name,
            Cells = new[] { "x" + count, item.Groups[3].Value },
            Keys = new IComparable[] { name, count, value },
        };
    }

    private static void Fact(MenuPage page, string label, string value)
    {
        // The first data cell is left empty so the value lines up with Row's value column.
        page.Entries.Add(new MenuEntry
        {
            Label = label,
            Cells = new[] { "", value },
        });
    }

    private static void Space(MenuPage page)
    {
        // A blank header entry used only as vertical space.
        page.Entries.Add(new MenuEntry { Label = "", IsHeader = true });
    }

    private static readonly Regex Tags = new Regex(@"<[^>]+>", RegexOptions.Compiled);
    internal static readonly Regex Found = new Regex(@"^Found (\d+) items? with a total value of \$(-?\d+)", RegexOptions.Compiled);
    internal static readonly Regex Catalogue = new Regex(@"^Found (\d+) total items from all moons\. \(Page (\d+) / (\d+)\)", RegexOptions.Compiled);
    internal static readonly Regex Quota = new Regex(@"^Quota fulfilled: (\$-?\d+ / \$-?\d+)(?: \(Need: (\$-?\d+)\))?", RegexOptions.Compiled);
    private static readonly Regex Overtime = new Regex(@"^Overtime bonus: (\$-?\d+)", RegexOptions.Compiled);
    private static readonly Regex Rate = new Regex(@"buying at %(\d+)", RegexOptions.Compiled);
    private static readonly Regex Asks = new Regex(@"\bCONFIRM or DENY\b", RegexOptions.Compiled);
    /// <summary>
    /// The lazy name stops before optional whitespace and "(xN)". The colon is optional, and the
    /// optional trailing "(word)" must end the line.
    /// </summary>
    internal static readonly Regex Item = new Regex(@"^(.+?)\s*\(x(\d+)\)\s*:?\s*(\$-?\d+)\s*(\(\w+\))?$", RegexOptions.Compiled);
    /// <summary>
    /// Splits catalogue lines into columns; single spaces inside a name are kept.
    /// </summary>
    private static readonly Regex Gap = new Regex(@"\s{2,}", RegexOptions.Compiled);
    private static readonly PageState State = new PageState();
    /// <summary>
    /// Static, so the item page's sort column survives each rebuild of that page.
    /// </summary>
    private static readonly PageState ItemState = new PageState();
}
