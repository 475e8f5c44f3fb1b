/*
 * Keeps a path of terminal views, each pairing a node the game loaded with one of this mod's menu
 * pages or with the game's own text. OnNodeLoaded decides whether a load is a fresh visit, a step
 * back, an application taking over, or a question to answer in a window, builds a View through
 * ViewFor, then pushes, replaces or trims History. Back, Restore and Home reload nodes through
 * Load; Back and Restore set the shared goingBack flag so OnNodeLoaded swaps the top entry instead
 * of adding one, and Quietly sets quiet so a load is not recorded at all. Remember copies the path
 * into left and Reopen copies it back, so a closed window can reopen where it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ClickableTerminal
{
    /// <summary>
    /// Remembers the page path the way a web page does. Visiting a page adds
    /// a step; going back loads the page before it, first sending the command
    /// the page leaves with, if it has one.
    /// </summary>
    internal static class Navigator
    {
        /// <summary>
        /// Indexes into terminal.terminalNodes.specialNodes, always read through Special, which
        /// yields null for an index past the end of that list.
        /// </summary>
        const int HelpNode = 13;
        const int WelcomeNode = 1;
        const int CannotAffordNode = 2;
        /// <summary>
        /// Index 0 is the oldest view and the last item is Current. OnNodeLoaded caps the length at
        /// MaxHistory by removing index 1, so the root view at index 0 survives trimming.
        /// </summary>
        static readonly List<View> History = new List<View>();
        const int MaxHistory = 30;
        /// <summary>
        /// True only while Back or Restore loads a node, so OnNodeLoaded treats that load as the
        /// top view coming back rather than a new visit. Both reset it in a finally block, so a
        /// throwing load cannot leave it set.
        /// </summary>
        static bool goingBack;

        /// <summary>
        /// Mod commands that go onto the mods page as they are, rather than
        /// under UNLISTED.
        /// </summary>
        static readonly HashSet<string> Handled = new HashSet<string> { "emotes" };

        /// <summary>What was last submitted to the terminal.</summary>
        internal static string Submitted;

        /// <summary>The command of the application that last took over the terminal.</summary>
        internal static string LastApplication;
        /// <summary>
        /// Set when an application takes over on the help screen. The next help screen load clears
        /// it and, unless LeaveToMenu is set, restores the page that was showing before.
        /// </summary>
        static bool inApplication;

        /// <summary>When set, the help screen after an application stays the menu.</summary>
        internal static bool LeaveToMenu;

        /// <summary>
        /// Null while History is empty, so callers test it or CanGoBack before reading a member.
        /// </summary>
        internal static View Current =>
            History.Count > 0 ? History[History.Count - 1] : null;

        /// <summary>
        /// Two entries are needed: one to drop and one to land on.
        /// </summary>
        internal static bool CanGoBack => History.Count > 1;

        internal static void Reset()
        {
            History.Clear();
            // Clearing the saved path as well means Reopen does nothing until Remember runs again.
            left = null;
        }

        /// <summary>The path behind the window right now, for REOPEN.</summary>
        internal static void Remember()
        {
            // Copies the list but not the View objects in it, so later pushes and pops on History
            // leave the saved path alone.
            left = new List<View>(History);
            // A confirmation that was abandoned earlier would reopen asking
            // what is already done; strip them the way going back does.
            while (left.Count > 1)
            {
                View top = left[left.Count - 1];
                // The loop peels off questions, views with a pending leave command, and real nodes
                // that fire a terminalEvent, stopping at the first other view. It always keeps at
                // least one entry.
                if (top.Question || top.Leave != null ||
                    (top.Node != null && !top.Virtual &&
                     !string.IsNullOrEmpty(top.Node.terminalEvent)))
                {
                    left.RemoveAt(left.Count - 1);
                }
                else break;
            }
        }

        internal static void Reopen(Terminal terminal)
        {
            // A path of only one view has nothing behind it, so it is not restored.
            if (!Settings.RememberLastPage.Value || left == null || left.Count < 2)
            {
                return;
            }
            History.Clear();
            History.AddRange(left);
            Restore(terminal);
        }
        /// <summary>
        /// The path saved by Remember; null after Reset.
        /// </summary>
        static List<View> left;

        // Loading a page without it counting as a visit.
        static bool quiet;

        /// <summary>
        /// Runs work with recording switched off, so a node loaded inside it leaves History
        /// untouched. The finally block turns recording back on even if work throws.
        /// </summary>
        internal static void Quietly(Action work)
        {
            quiet = true;
            try { work(); }
            finally { quiet = false; }
        }

        /// <summary>
        /// Order matters here: the application check runs before the flags are cleared, the welcome
        /// skip runs before anything is recorded, and the window checks return before History
        /// changes, so a question or short answer shown in a window never becomes a step on the
        /// path.
        /// </summary>
        internal static void OnNodeLoaded(Terminal terminal, TerminalNode node)
        {
            if (quiet || node == null || terminal.terminalNodes == null)
            {
                return;
            }
            // Worked out before anything changes Current. It is true only when the player was
            // looking at one of this mod's non-question pages and this load is not a step back,
            // and it decides whether the result opens as a window.
            bool asked = TerminalMouse.PagesOn && !goingBack && Current != null && Current.Page != null &&
                         !Current.Question;
            TerminalNode help = Special(terminal, HelpNode);
            // An application that takes over the terminal shows the help
            // screen; the path stays as it was until it gives the terminal back.
            if (!goingBack && node == help && History.Count > 0)
            {
                // An application counts as owed when it is not running yet but the submitted
                // command is registered with InteractiveTerminal or an InteractiveTerminal object
                // exists. The command is kept in LastApplication and the path is left exactly as
                // it was.
                bool running = InteractiveTerminal.Running();
                bool owed = !running &&
                            (InteractiveTerminal.Registered(Submitted ?? "") != null ||
                             GameObject.Find("InteractiveTerminal") != null);
                if (owed)
                {
                    LastApplication = Submitted;
                    Submitted = null;
                    inApplication = true;
                    return;
                }
                // With an application finished or still running, this help screen is the way out
                // of it. The previous top view is reloaded through Restore instead of the menu
                // being recorded.
                if (inApplication || running)
                {
                    inApplication = false;
                    if (!LeaveToMenu)
                    {
                        Restore(terminal);
                        return;
                    }
                }
            }
            // Every path past this point clears both flags, so LeaveToMenu affects a single help
            // screen at most.
            inApplication = false;
            LeaveToMenu = false;
            // The help node loaded here goes through OnNodeLoaded again and is recorded there. The
            // welcome node itself never reaches History.
            if (!goingBack && Settings.SkipWelcome.Value && help != null &&
                node == Special(terminal, WelcomeNode))
            {
                terminal.LoadNewNode(help);
                return;
            }
            View before = Current;
            // The previous top was a question and a different node has arrived, so this load is
            // its answer. History.Count > 1 guarantees that before is not null.
            bool answered = !goingBack && History.Count > 1 && before.Node != null &&
                            before.Question && before.Node != node;
            // Denying a question goes back to the page before it instead of
            // showing the game's cancellation notice.
            if (answered && before.Node.overrideOptions && IsDenial(before.Node, node))
            {
                // Back pops the question view and reloads the page that asked it.
                Back(terminal);
                return;
            }
            // The game keeps the previous text under this page; after a page
            // of ours or a question, only the new node's text is shown.
            if (!goingBack && !node.clearPreviousText &&
                (answered || before != null && before.Page != null))
            {
                Commands.ShowOnly(terminal, node);
            }
            // The view is built from the node and whatever the terminal screen shows at this
            // moment.
            View view = ViewFor(terminal, node, help, answered);
            Plugin.Debug("Page loaded: " + node.name + " (keyword " + (KeywordOf(terminal, node) ?? "-") +
                         ", typed \"" + Submitted + "\"), " +
                         (view.Page != null || view.Builder != null ? "our page" : "game text"));
            // A question asked from one of our pages is answered in a window.
            if (asked && view.Question)
            {
                // The text the game printed for the question becomes the body of the confirmation
                // window.
                string printed = Window.Tidy(terminal.screenText.text, "");
                // Returning straight after this leaves History on the page that asked. Closing the
                // window sends deny. CONFIRM sends confirm, shows the game's reply in a second
                // window, and rebuilds the current page so its contents reflect the purchase or
                // action.
                Window.Show(new Window
                {
                    Title = "CONFIRM",
                    Text = printed,
                    Closing = () => Commands.Ask(terminal, "deny"),
                    Buttons =
                    {
                        new ToolButton
                        {
                            Label = "CONFIRM",
                            Click = () =>
                            {
                                Window.Drop();
                                string answer = Commands.Ask(terminal, "confirm");
                                Window.Show(new Window
                                {
                                    Title = "CONFIRM",
                                    Text = Window.Tidy(answer, ""),
                                });
                                Rebuild(terminal);
                            },
                        },
                        new ToolButton { Label = "DENY", Click = Window.Close },
                    },
                });
                return;
            }
            // Text that LguContracts recognises is handed to it, and the current page is rebuilt
            // in place rather than a new view being recorded.
            if (asked && view.Generic && !view.Question && LguContracts.Owns(terminal.screenText.text))
            {
                LguContracts.Show(terminal, terminal.screenText.text);
                Rebuild(terminal);
                return;
            }
            // A brief game reply to a command chosen from one of this mod's pages opens in a
            // window over that page instead of replacing it.
            if (asked && view.Generic && !view.Question && IsShortAnswer(terminal, node))
            {
                Window.Show(new Window
                {
                    Title = "TERMINAL",
                    Text = Window.Tidy(Commands.PageText(terminal, node), ""),
                });
                Rebuild(terminal);
                return;
            }
            if (goingBack)
            {
                // A view that took the navigation home is not this node; stay
                // where it went.
                if (History.Count > 0 && Current.Virtual)
                {
                    Rebuild(terminal);
                    return;
                }
                // Stepping back: this is the view already there, brought back
                // fresh by the command's own page; don't add to the path.
                if (History.Count > 0)
                {
                    // The freshly built view takes the place of the one already on top, labelled
                    // against the view below it.
                    LabelReturn(view, History.Count > 1 ? History[History.Count - 2] : null, false);
                    History[History.Count - 1] = view;
                }
                else
                {
                    History.Add(view);
                }
                return;
            }
            // Help and welcome are roots: they clear the path and start it again.
            if (node == help || node == Special(terminal, WelcomeNode))
            {
                History.Clear();
                History.Add(view);
                return;
            }
            if (History.Count == 0)
            {
                // A command typed to the bare prompt, with no page behind it:
                // point back at the menu rather than dead-ending.
                History.Add(new View { IsHome = true, Node = help });
            }
            if (answered)
            {
                // The page that asked the question is done with; the page it
                // leads to replaces it.
                History.RemoveAt(History.Count - 1);
            }
            LabelReturn(view, Current, answered);
            // The same node loaded again replaces itself.
            if (Current.Node == node && History.Count > 1)
            {
                History[History.Count - 1] = view;
            }
            else
            {
                History.Add(view);
            }
            // For example, a 31st entry removes index 1, so the list keeps its root and the 29
            // newest views.
            if (History.Count > MaxHistory)
            {
                History.RemoveAt(1);
            }
        }

        /// <summary>
        /// Runs the current view's leave command, pops it, then also pops views whose node fires a
        /// terminalEvent, because reloading one would run that event again. The view left on top is
        /// reloaded with goingBack set, so OnNodeLoaded swaps it rather than adding to the path.
        /// </summary>
        internal static void Back(Terminal terminal)
        {
            if (!CanGoBack)
            {
                return;
            }
            Dismiss(terminal);
            History.RemoveAt(History.Count - 1);
            while (History.Count > 1 && Current.Node != null &&
                   !string.IsNullOrEmpty(Current.Node.terminalEvent))
            {
                History.RemoveAt(History.Count - 1);
            }
            // Home views hold the help node through IsHome; loading the help node rebuilds the
            // main menu.
            TerminalNode target = Current.IsHome ? Special(terminal, HelpNode) : Current.Node;
            if (target == null)
            {
                // When the target is missing, the popped views stay popped and nothing is loaded.
                return;
            }
            goingBack = true;
            try { Load(terminal, target); }
            finally { goingBack = false; }
        }

        /// <summary>
        /// Reloads the top view without popping anything. Pages opened through Open are only
        /// rebuilt, since their node belongs to the page they were opened from.
        /// </summary>
        static void Restore(Terminal terminal)
        {
            if (Current == null)
            {
                return;
            }
            if (Current.Virtual)
            {
                Rebuild(terminal);
                return;
            }
            TerminalNode target = Current.IsHome ? Special(terminal, HelpNode) : Current.Node;
            if (target == null)
            {
                return;
            }
            goingBack = true;
            try { Load(terminal, target); }
            finally { goingBack = false; }
        }

        static void Dismiss(Terminal terminal)
        {
            View view = Current;
            if (view == null || view.Leave == null)
            {
                return;
            }
            // Leave is cleared before the command is submitted, so each view sends it at most
            // once, even if submitting loads a node that comes back through Navigator.
            string leave = view.Leave;
            view.Leave = null;
            Commands.Submit(terminal, leave);
        }

        internal static void Home(Terminal terminal)
        {
            TerminalNode help = Special(terminal, HelpNode);
            if (help != null)
            {
                Dismiss(terminal);
                // Loaded without goingBack, so OnNodeLoaded resets the path to this single help
                // view.
                Load(terminal, help);
            }
        }

        /// <summary>
        /// Pushes a page built in code on top of the current node. Nothing is pushed if the builder
        /// throws or returns null, or if there is no view to open it from; this push is not capped
        /// by MaxHistory.
        /// </summary>
        internal static void Open(Func<MenuPage> builder)
        {
            MenuPage page = Try(builder);
            if (page != null && Current != null)
            {
                History.Add(new View { Node = Current.Node, Page = page, Builder = builder, Virtual = true });
            }
        }

        internal static void DropCurrent()
        {
            // Only a page pushed by Open is removed, and the root entry never is.
            if (History.Count > 1 && Current.Virtual)
            {
                History.RemoveAt(History.Count - 1);
            }
        }

        /// <summary>
        /// A view with somewhere to continue to goes there, such as welcome leading to help or an
        /// acceptAnything node leading to its first option. Otherwise, a view with a return label
        /// goes back.
        /// </summary>
        internal static void Continue(Terminal terminal)
        {
            if (Current != null && Current.ContinueTo != null)
            {
                Load(terminal, Current.ContinueTo);
                return;
            }
            if (Current != null && Current.ReturnLabel != null)
            {
                Back(terminal);
            }
        }

        /// <summary>
        /// Only plain views get a label, since pages, continuations and questions have their own
        /// way out. Coming from a non-home page titled MOONS gives "[ BACK TO MOONS ]"; with no
        /// such page, an answered question gives "[ CONTINUE ]", and anything else keeps no label.
        /// </summary>
        static void LabelReturn(View view, View before, bool answered)
        {
            if (view.Page != null || view.ContinueTo != null || view.Question)
            {
                return;
            }
            if (before != null && before.Page != null && !before.IsHome)
            {
                view.ReturnLabel = "[ BACK TO " + before.Page.Title + " ]";
                return;
            }
            if (answered)
            {
                view.ReturnLabel = "[ CONTINUE ]";
            }
        }

        static string ReturnTitle()
        {
            // While going back, the top entry is the view being replaced, so the search starts one
            // below it. Questions are skipped, a home view gives MENU, and the first other view
            // decides; a game-text view gives null.
            for (int i = History.Count - (goingBack ? 2 : 1); i >= 0; i--)
            {
                View view = History[i];
                if (view.Question)
                {
                    continue;
                }
                if (view.IsHome)
                {
                    return "MENU";
                }
                return view.Page != null ? view.Page.Title : null;
            }
            return null;
        }

        /// <summary>
        /// True when answer is the result of the question's option whose noun word is exactly deny.
        /// </summary>
        static bool IsDenial(TerminalNode question, TerminalNode answer)
        {
            if (question.terminalOptions == null)
            {
                return false;
            }
            foreach (CompatibleNoun option in question.terminalOptions)
            {
                if (option?.noun != null && option.noun.word == "deny" && option.result == answer)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the current view's page again from its builder. If building fails, the old page
        /// stays.
        /// </summary>
        internal static void Rebuild(Terminal terminal)
        {
            View view = Current;
            if (view == null || view.Builder == null)
            {
                return;
            }
            MenuPage page = Try(view.Builder);
            if (page != null)
            {
                view.Page = page;
            }
        }

        static void Load(Terminal terminal, TerminalNode node)
        {
            // Any scrollbar coroutine still running is stopped before a new one starts, so only
            // one runs after each load.
            terminal.LoadNewNode(node);
            if (terminal.forceScrollbarCoroutine != null)
            {
                terminal.StopCoroutine(terminal.forceScrollbarCoroutine);
            }
            terminal.forceScrollbarCoroutine = terminal.StartCoroutine(terminal.forceScrollbarUp());
        }

        /// <summary>
        /// Checks run in order and the first match wins: help, welcome, acceptAnything, the mod's
        /// own keyword pages or a question, the claimers, confirmation text, then the result pages.
        /// A view whose builder fails or is missing has a null Page and shows the game's own text.
        /// </summary>
        static View ViewFor(Terminal terminal, TerminalNode node, TerminalNode help, bool answered)
        {
            View view = new View { Node = node };
            if (node == help)
            {
                // Vanilla main commands fill the menu, and the other advertised commands go to the
                // mods page. MODS is offered only if that page builds to something when tried now.
                // With no vanilla entries found, the help screen stays game text and the view is
                // not marked home.
                List<MenuEntry> entries = HelpParser.Parse(terminal.screenText.text);
                List<MenuEntry> main = entries.FindAll(KnownCommands.IsVanillaMain);
                List<MenuEntry> advertised = entries.FindAll(entry =>
                    !KnownCommands.IsVanillaMain(entry) &&
                    !KnownCommands.IsHidden(entry.Command ?? entry.Prefill));
                Func<MenuPage> mods = () => ModsPage(terminal, advertised);
                if (main.Count > 0 && Try(mods) != null)
                {
                    main.Add(new MenuEntry
                    {
                        Label = "MODS",
                        Description = "What the installed mods add to this terminal.",
                        Open = mods,
                    });
                }
                if (main.Count > 0)
                {
                    view.IsHome = true;
                    view.Page = MenuLook(terminal, new MenuPage { Title = "MAIN MENU", Entries = main });
                }
                return view;
            }
            if (node == Special(terminal, WelcomeNode))
            {
                view.ContinueTo = help;
                view.Page = WelcomePage.Build();
                return view;
            }
            // The view has no page of its own; Continue follows the first option's result.
            if (node.acceptAnything && node.terminalOptions != null && node.terminalOptions.Length != 0)
            {
                view.ContinueTo = node.terminalOptions[0].result;
                return view;
            }
            // A node with overrideOptions asks a question when any of its option words appears in
            // the printed text, compared ignoring case.
            List<string> answers = new List<string>();
            if (node.overrideOptions && node.terminalOptions != null)
            {
                foreach (CompatibleNoun option in node.terminalOptions)
                {
                    if (option?.noun != null && !string.IsNullOrWhiteSpace(option.noun.word))
                    {
                        answers.Add(option.noun.word);
                    }
                }
            }
            string shown = terminal.screenText.text;
            if (answers.Count > 0 &&
                answers.Exists(answer => shown.IndexOf(answer, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                // The screen text is captured now, so a later rebuild still shows the original
                // question after the screen has changed.
                string question = terminal.screenText.text;
                view.Question = true;
                view.Builder = () => ConfirmPage.Build(terminal, node) ?? ResultPages.Question(question, answers);
            }
            else
            {
                view.Builder = BuilderFor(terminal, node);
            }
            if (view.Builder == null)
            {
                // Each claimer sets view.Builder itself when it recognises the text, and the first
                // to claim stops the rest.
                if (SellMyScrapPages.Claim(terminal, view, terminal.screenText.text, ReturnTitle()) ||
                    ScrapBankPages.Claim(terminal, view, terminal.screenText.text, Submitted, ReturnTitle()) ||
                    WeatherForecast.Claim(terminal, view, terminal.screenText.text) ||
                    Contracts.Claim(terminal, view, terminal.screenText.text))
                {
                    view.Page = Try(view.Builder);
                    return view;
                }
            }
            if (view.Builder == null)
            {
                // A node with no option words that still asks to confirm gets a two-answer
                // question. Its leave command, deny, is sent by Dismiss if the player leaves
                // without answering.
                if (ResultPages.AsksToConfirm(shown) ||
                    node.isConfirmationNode && shown.IndexOf("confirm", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    string question = terminal.screenText.text;
                    view.Question = true;
                    view.Leave = "deny";
                    view.Builder = () => ResultPages.Question(question, new[] { "confirm", "deny" });
                }
            }
            if (view.Builder == null)
            {
                // Captured before the builders run, so a rebuilt page keeps the title it was first
                // given to return to.
                string back = ReturnTitle();
                string printed = terminal.screenText.text;
                if (node == Special(terminal, CannotAffordNode))
                {
                    view.Builder = () => ResultPages.CannotAfford(terminal, back);
                }
                else if (answered && ResultPages.IsReceipt(terminal, node))
                {
                    view.Builder = () => ResultPages.Receipt(terminal, node, back);
                }
                else if (TooManyEmotesStore.IsStore(printed))
                {
                    view.Builder = () => TooManyEmotesStore.Build(terminal, printed, back);
                }
                else if (ResultPages.ListsChances(printed))
                {
                    view.Builder = () => ResultPages.Chances(terminal, printed, back);
                }
                else if (node.displayTexture == null && terminal.displayingPersistentImage == null &&
                         ResultPages.IsProse(printed))
                {
                    if (node.creatureFileID >= 0)
                    {
                        view.Builder = () => ResultPages.Creature(terminal, node, printed, back);
                    }
                    else if (node.storyLogFileID >= 0)
                    {
                        view.Builder = () => ResultPages.Log(terminal, node, printed, back);
                    }
                    else
                    {
                        view.Generic = true;
                        view.Builder = () => ResultPages.Document(terminal, printed, back);
                    }
                }
            }
            if (view.Builder != null)
            {
                view.Page = Try(view.Builder);
            }
            else
            {
                // Generic marks game text with no page. Together with asked, it lets a short reply
                // open in a window instead of being recorded.
                view.Generic = true;
            }
            return view;
        }

        static Func<MenuPage> BuilderFor(Terminal terminal, TerminalNode node)
        {
            // Chooses by the keyword that leads to the node. Store, decor and upgrades share one
            // page, and other captures the printed list now for CommandsPage.
            switch (KeywordOf(terminal, node))
            {
                case "moons":
                    return () => MoonsPage.Build(terminal);
                case "store":
                case "decor":
                case "upgrades":
                    return () => StorePage.Build(terminal);
                case "bestiary":
                    return () => BestiaryPage.Build(terminal);
                case "storage":
                    return () => StoragePage.Build(terminal);
                case "scan":
                    return () => ScanPage.Build(terminal);
                case "sigurd":
                    return () => LogsPage.Build(terminal);
                case "listinside":
                    return () => SelectableInteriorsPage.Build(terminal);
                case "other":
                {
                    string printed = terminal.screenText.text;
                    return () => CommandsPage(terminal, printed);
                }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Every page build goes through here: an exception is logged and becomes null, which
        /// leaves the game's own text on screen.
        /// </summary>
        static MenuPage Try(Func<MenuPage> builder)
        {
            try
            {
                return builder();
            }
            catch (Exception e)
            {
                Plugin.Log.LogError(string.Format(
                    "Could not build a terminal page, showing the game's own instead: {0}", e));
                return null;
            }
        }

        /// <summary>
        /// Builds the vanilla other-commands list from the printed text plus commands KnownCommands
        /// adds, folds the monitor commands into one MONITOR entry, attaches windows to transmit
        /// and eject, and trims labels. An empty list returns null, so the game's own text stays.
        /// </summary>
        static MenuPage CommandsPage(Terminal terminal, string printed)
        {
            MenuPage page = new MenuPage
            {
                Title = "OTHER COMMANDS",
                Entries = HelpParser.Parse(printed).FindAll(KnownCommands.IsVanillaOther),
            };
            page.Entries.AddRange(KnownCommands.UnexplainedFor(terminal));
            // The first monitor-related position is kept. For example, [a, view monitor, b]
            // becomes [a, b] after RemoveAll, and MONITOR goes back in at index 1; the Min guards
            // against that index now being past the end.
            int monitorAt = page.Entries.FindIndex(entry =>
                entry.Command == "view monitor" || TargetsPage.Handles(entry.Prefill?.Trim()));
            if (monitorAt >= 0)
            {
                page.Entries.RemoveAll(entry =>
                    entry.Command == "view monitor" || TargetsPage.Handles(entry.Prefill?.Trim()));
                page.Entries.Insert(Mathf.Min(monitorAt, page.Entries.Count), new MenuEntry
                {
                    Label = "MONITOR",
                    Description = "The ship's radar: watch the crew, ping boosters, open doors by code.",
                    Open = () => TargetsPage.MonitorPage(terminal),
                });
            }
            foreach (MenuEntry entry in page.Entries)
            {
                string prefill = entry.Prefill != null ? entry.Prefill.Trim() : null;
                if (TargetsPage.Handles(prefill))
                {
                    entry.Open = () => TargetsPage.MonitorPage(terminal);
                }
                else if (TransmitPage.Handles(prefill))
                {
                    entry.Click = () => TransmitPage.ShowWindow(terminal);
                }
                else if (entry.Command == "eject")
                {
                    // Eject is only sent after a window asks; its reply is shown in a second
                    // window.
                    entry.Click = () => Window.Show(new Window
                    {
                        Title = "EJECT THE CREW?",
                        Text = "Everyone on board is fired out of the airlock and the run starts over. This cannot be undone.",
                        Buttons =
                        {
                            new ToolButton
                            {
                                Label = "EJECT",
                                Click = () => Window.Show(new Window
                                {
                                    Title = "EJECT",
                                    Text = Window.Tidy(Commands.Ask(terminal, "eject", "confirm"), ""),
                                }),
                            },
                            new ToolButton { Label = "CANCEL", Click = Window.Close },
                        },
                    });
                }
                else if (entry.Command == "view monitor")
                {
                    string command = entry.Command;
                    entry.Label = "VIEW MONITOR";
                    entry.Click = () =>
                    {
                        View before = Current;
                        Commands.Submit(terminal, command);
                        if (Current != before)
                        {
                            Back(terminal);
                        }
                    };
                }
            }
            if (page.Entries.Count == 0)
            {
                return null;
            }
            foreach (MenuEntry entry in page.Entries)
            {
                // Bracketed hints are stripped from labels, so "TRANSMIT [message]" becomes
                // "TRANSMIT". This runs after the entries are matched by Command and Prefill, so
                // that matching is not affected.
                entry.Label = Regex.Replace(entry.Label, "\\s*\\[[^\\]]*\\]", "").Trim();
            }
            // Added after the labels are trimmed, and only when the monsters setting is not Off.
            if (Settings.Monsters.Value != MonsterDetail.Off)
            {
                page.Entries.Add(new MenuEntry
                {
                    Label = "MONSTER SCAN",
                    Description = "What is alive on this moon right now.",
                    Open = MonstersPage.Build,
                });
            }
            page.Subtitle = "Ship and crew commands";
            MenuLook(terminal, page);
            MenuEntry monitor = page.Entries.FirstOrDefault(entry => entry.Label == "VIEW MONITOR");
            if (monitor != null)
            {
                monitor.LiveCells = () => new[] { terminal.displayingPersistentImage != null ? "ON" : "OFF" };
                monitor.Cells = monitor.LiveCells();
            }
            return page;
        }

        /// <summary>
        /// Lists the mods' commands: groups, singles, entries added through the API, then any
        /// remaining InteractiveTerminal commands that are neither hidden nor already listed. Other
        /// commands advertised on help or on the other page that are not vanilla or already listed
        /// either join the page, if they are in Handled, or go under UNLISTED. Returns null when
        /// there is nothing at all to show.
        /// </summary>
        static MenuPage ModsPage(Terminal terminal, List<MenuEntry> advertised)
        {
            MenuPage page = new MenuPage { Title = "MODS" };
            page.Entries.AddRange(KnownCommands.GroupEntries());
            page.Entries.AddRange(KnownCommands.SinglesAmong(InteractiveTerminal.Commands()));
            foreach (MenuEntry added in Api.TerminalMenu.Added)
            {
                page.Entries.Add(new MenuEntry
                {
                    Label = added.Label.ToUpperInvariant(),
                    Command = added.Command,
                    Description = added.Description,
                });
            }
            // Keys are normalized commands, and an entry with neither Command nor Prefill counts
            // as the empty string. HashSet.Add returns false for a key already present, which
            // skips duplicates.
            HashSet<string> listed = new HashSet<string>(page.Entries.Select(entry =>
                Commands.Normalize(entry.Command ?? entry.Prefill ?? "")));
            foreach (string command in InteractiveTerminal.Commands())
            {
                if (!KnownCommands.IsHidden(command) && listed.Add(Commands.Normalize(command)))
                {
                    page.Entries.Add(new MenuEntry { Label = command.ToUpperInvariant(), Command = command });
                }
            }
            List<MenuEntry> offered = new List<MenuEntry>(advertised);
            TerminalNode other = NodeOf(terminal, "other");
            if (other != null && other.displayText != null)
            {
                offered.AddRange(HelpParser.Parse(other.displayText).FindAll(entry =>
                    !KnownCommands.IsVanillaOther(entry) &&
                    !KnownCommands.IsHidden(entry.Command ?? entry.Prefill)));
            }
            HashSet<string> known = new HashSet<string>(KnownCommands.VanillaCommands());
            List<MenuEntry> unlisted = new List<MenuEntry>();
            foreach (MenuEntry entry in page.Entries)
            {
                known.Add(Commands.Normalize(entry.Command ?? entry.Prefill ?? ""));
            }
            foreach (MenuEntry entry in offered)
            {
                string command = Commands.Normalize(entry.Command ?? entry.Prefill ?? "");
                // A false result means the command is vanilla or already on the page, so it is
                // skipped. For example, an advertised emotes not yet listed passes and, being in
                // Handled, is added with a click that submits it.
                if (!known.Add(command))
                {
                    continue;
                }
                if (Handled.Contains(command))
                {
                    entry.Click = () => Commands.Submit(terminal, command);
                    page.Entries.Add(entry);
                }
                else
                {
                    // A fresh entry keeps only label, command, prefill and open, leaving out the
                    // description and any click from the parsed help text.
                    unlisted.Add(new MenuEntry
                    {
                        Label = entry.Label,
                        Command = entry.Command,
                        Prefill = entry.Prefill,
                        Open = entry.Open,
                    });
                }
            }
            foreach (MenuEntry entry in Discovery.Unlisted(terminal, known))
            {
                unlisted.Add(new MenuEntry { Label = entry.Label, Command = entry.Command, Prefill = entry.Prefill });
            }
            if (unlisted.Count > 0)
            {
                // Sorted by label ignoring case, and counted in the subtitle, for example "4
                // commands".
                List<MenuEntry> sorted = unlisted
                    .OrderBy(entry => entry.Label, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                page.Entries.Add(new MenuEntry
                {
                    Label = "UNLISTED",
                    Description = "Commands of mods this terminal has no page for. Clicking one runs it the way typing it would.",
                    Open = () => Answers.InWindows(terminal, MenuLook(terminal, new MenuPage
                    {
                        Title = "UNLISTED",
                        Subtitle = string.Format("{0} commands", sorted.Count),
                        Entries = sorted,
                    })),
                });
            }
            // A null page makes the help screen leave MODS off the main menu.
            if (page.Entries.Count == 0)
            {
                return null;
            }
            page.Subtitle = "What the installed mods add to this terminal";
            return Answers.InWindows(terminal, MenuLook(terminal, page));
        }

        /// <summary>
        /// Every menu page gets the status panel, live panels following the ShipControls setting,
        /// and the same Sized call; the page itself is returned for chaining.
        /// </summary>
        internal static MenuPage MenuLook(Terminal terminal, MenuPage page)
        {
            page.Extra = () => StatusPanel.Build(terminal);
            page.LivePanels = Settings.ShipControls.Value;
            return page.Sized(0.8f, 0.7f, 0.9f);
        }

        static bool IsShortAnswer(Terminal terminal, TerminalNode node)
        {
            // Markup tags are removed before measuring, so "<b>Done.</b>" counts as "Done.", five
            // characters on one line.
            string text = Regex.Replace(node.displayText ?? "", "<[^>]*>", "").Trim();
            int lines = text.Split('\n').Count(line => line.Trim().Length > 0);
            // Short means 3 to 199 characters on at most three non-blank lines, with a node that
            // has no options and no purchase, reroute, creature, log or planet info to show, and
            // is neither help nor welcome.
            return text.Length > 2 && text.Length < 200 && lines <= 3 && !node.acceptAnything &&
                   (node.terminalOptions == null || node.terminalOptions.Length == 0) &&
                   node.buyItemIndex < 0 && node.buyVehicleIndex < 0 && node.shipUnlockableID < 0 &&
                   node.buyRerouteToMoon < 0 && node.creatureFileID < 0 && node.storyLogFileID < 0 &&
                   node.displayPlanetInfo < 0 &&
                   node != Special(terminal, HelpNode) &&
                   node != Special(terminal, WelcomeNode);
        }

        /// <summary>
        /// Returns the result of the first keyword whose word matches exactly, case included, or
        /// null.
        /// </summary>
        static TerminalNode NodeOf(Terminal terminal, string word)
        {
            TerminalKeyword[] keywords = terminal.terminalNodes.allKeywords;
            if (keywords == null)
            {
                return null;
            }
            foreach (TerminalKeyword keyword in keywords)
            {
                if (keyword != null && keyword.word == word)
                {
                    return keyword.specialKeywordResult;
                }
            }
            return null;
        }

        /// <summary>
        /// The reverse lookup: the word of the first keyword leading to this node, or null when no
        /// keyword does.
        /// </summary>
        static string KeywordOf(Terminal terminal, TerminalNode node)
        {
            TerminalKeyword[] keywords = terminal.terminalNodes.allKeywords;
            if (keywords == null)
            {
                return null;
            }
            foreach (TerminalKeyword keyword in keywords)
            {
                if (keyword != null && keyword.specialKeywordResult == node)
                {
                    return keyword.word;
                }
            }
            return null;
        }

        static TerminalNode Special(Terminal terminal, int index)
        {
            var specialNodes = terminal.terminalNodes.specialNodes;
            // Only the upper bound is checked; the indexes passed in are the constants above.
            if (specialNodes == null || index >= specialNodes.Count)
            {
                return null;
            }
            return specialNodes[index];
        }
    }
}
