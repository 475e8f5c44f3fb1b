/*
 * Works out which extra menu entries the clickable terminal shows for commands that other loaded
 * plugins register, and which registered words to keep off generic listings. Present() filters the
 * group table by BepInEx's Chainloader.PluginInfos on every call, so each query reflects the
 * plugins loaded at that moment. GroupEntries yields one entry per present group, and that entry's
 * page is built only when it is opened, through PageOf. SinglesAmong and UnexplainedFor add
 * standalone entries. IsHidden, IsVanillaMain, IsVanillaOther and VanillaCommands let callers
 * filter out vanilla words and words that a group already covers. Click handlers look up the
 * Terminal at click time rather than holding one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Bootstrap;
using UnityEngine;

namespace ClickableTerminal;

// Commands of other mods, grouped by the plugin that registers them. A group is shown
// only while its plugin is loaded.
internal static class KnownCommands
{
    // Words kept off the menu.
    private static readonly HashSet<string> Hidden = new()
    {
        "reset credits", "melanie", "upgrades", "decor", "simulate", "filter", "preview",
        "sort"
    };

    // Vanilla keywords with no page of their own; each is listed only if the terminal has
    // the keyword.
    private static readonly MenuEntry[] Unexplained =
    {
        new() { Label = "LOGS", Command = "sigurd", Description = "Read the log entries the crew has found." },
        new() { Label = "EJECT", Command = "eject", Description = "Fire the crew out of the airlock and start over." }
    };

    // Commands a mod registers without a description. Each is listed only while it is
    // registered and no present group claims it (SinglesAmong).
    private static readonly MenuEntry[] Singles =
    {
        new() { Label = "SHIP INVENTORY", Command = "ship", Description = "Put items away in the ship's inventory and take them out." },
        new() { Label = "MERGE SCRAP", Command = "merge", Description = "Merge scrap of the same kind into one item." },
        new() { Label = "REVIVE", Command = "revive", Description = "Bring dead crew members back to life, for credits." },
        new() { Label = "WEATHER PROBE", Command = "probe", Description = "Change the weather on a moon, for credits." }
    };

    // Commands listed whenever their plugin is loaded.
    private static readonly KeyValuePair<string, MenuEntry>[] PluginSingles =
    {
        new("ExtraDaysToDeadline", new MenuEntry
        {
            Label = "BUY EXTRA DAY",
            Command = "buyday",
            Description = "Ask the Company for one more day to reach the quota, for credits.",
            Click = () => Answers.Run(TheTerminal(), "BUY EXTRA DAY", "buyday", ask: true)
        }),
        new("abu.TooMuchScrap", new MenuEntry
        {
            Label = "TOO MUCH SCRAP",
            Command = "merge",
            Description = "Merge nearby piles of small scrap (bones, body parts) into one, to cut lag. Host only.",
            Click = () => Answers.AskFirst(TheTerminal(), "MERGE SCRAP",
                "Merge the small scrap lying close together in the ship into fewer pieces?" +
                "\n\n<alpha=#99>Only the kinds set in the mod's config merge (body parts and " +
                "bones by default), only the host can, and by default only at the Company.",
                "MERGE", "merge")
        }),
        new("BLUJAY.WeatherReroll", new MenuEntry
        {
            Label = "WEATHER REROLL",
            Command = "reroll",
            Description = "Roll the weather of every moon again, for credits. Each reroll that day costs more.",
            Click = () => Answers.Run(TheTerminal(), "WEATHER REROLL", "reroll", ask: false)
        })
    };

    // The words filed under a single that are not its keyword but an alias.
    private static readonly HashSet<string> SingleAliases = new()
    {
        "merge scrap", "mergescrap", "scrapmerge", "weather"
    };

    // One plugin's commands under its own heading: either a list of entries or a page
    // of its own.
    internal class Group
    {
        /// <summary>
        /// Plugin GUID that Present looks up as a key in Chainloader.PluginInfos; the group appears
        /// on no menu and hides no word unless this key is present.
        /// </summary>
        internal string Plugin;
        /// <summary>
        /// Used both as the label of the group's entry in GroupEntries and as the title of the page
        /// that PageOf builds.
        /// </summary>
        internal string Title;
        internal string Description;
        /// <summary>
        /// Words compared with an exact Contains against the Normalize'd word in IsHidden and
        /// SinglesAmong, so each must already be written in the form Commands.Normalize produces.
        /// Groups with nothing to claim use an empty array, because both callers read this field
        /// without a null check.
        /// </summary>
        internal string[] Claims;
        /// <summary>
        /// Read by PageOf only when Page is null, so a group without Page needs this list.
        /// </summary>
        internal MenuEntry[] Entries;
        /// <summary>
        /// Commands whose entries PageOf shows only while InteractiveTerminal.Registered finds
        /// them; matched against each entry's Command with a case-sensitive Contains. A null value
        /// is treated as an empty list.
        /// </summary>
        internal string[] OnlyIfRegistered;
        /// <summary>
        /// Optional test for words the group covers beyond Claims; IsHidden passes it the
        /// normalized word, and a null test counts as false.
        /// </summary>
        internal Func<string, bool> Owns;
        /// <summary>
        /// When set, PageOf returns this page and ignores Entries and OnlyIfRegistered.
        /// </summary>
        internal Func<MenuPage> Page;
    }

    /// <summary>
    /// Present keeps this order, so the group entries on the menu appear in the order listed here.
    /// </summary>
    private static readonly Group[] Groups =
    {
        new()
        {
            // This group claims "probe", so SinglesAmong drops the standalone WEATHER PROBE single
            // while this plugin is loaded; the group's own probe entry then shows only if probe is
            // registered.
            Plugin = "com.malco.lethalcompany.moreshipupgrades",
            Title = "LATEGAME UPGRADES",
            Description = "Upgrade store, contracts and the crew's other tools.",
            Claims =
            [
                "lategame", "lgu", "lategame store", "lgc", "contracts", "contract",
                "contract info", "trade", "trade player credits", "lgu trade", "convert",
                "pc", "interns", "intern", "atk", "initattack", "cd", "cooldown", "extend deadline", "probe",
                "demon", "lookup", "bruteforce"
            ],
            OnlyIfRegistered = ["lgu", "contracts", "trade", "convert", "extend deadline", "probe"],
            Entries =
            [
                new MenuEntry
                {
                    // "lgu" is in OnlyIfRegistered, so PageOf either replaces this entry with a
                    // copy carrying the registered spelling or leaves it out.
                    Label = "UPGRADE STORE",
                    Command = "lgu",
                    Description = "Buy upgrades for the ship and the crew."
                },
                new MenuEntry
                {
                    Label = "CONTRACTS",
                    Command = "contracts",
                    Description = "Take on a contract for a reward."
                },
                new MenuEntry
                {
                    Label = "EXTEND DEADLINE",
                    Command = "extend deadline",
                    Description = "Buy more days before the quota is due."
                },
                new MenuEntry
                {
                    Label = "WEATHER PROBE",
                    Command = "probe",
                    Description = "Change the weather on a moon."
                },
                new MenuEntry
                {
                    Label = "INTERNS",
                    Command = "interns",
                    Description = "Replace the dead player on the radar with a new employee."
                },
                new MenuEntry
                {
                    Label = "TRADE CREDITS",
                    Command = "trade",
                    Description = "Give player credits to someone else."
                },
                new MenuEntry
                {
                    Label = "CONVERT CREDITS",
                    Command = "convert",
                    Description = "Change company credits into player credits and back."
                },
                new MenuEntry
                {
                    Label = "STUN ATTACK",
                    Command = "atk",
                    Description = "Stun nearby enemies. Needs the Discombobulator."
                },
                new MenuEntry
                {
                    Label = "STUN COOLDOWN",
                    Command = "cd",
                    Description = "How long until the stun can be used again."
                },
                new MenuEntry
                {
                    Label = "EXORCISM",
                    Click = () => LguContracts.Exorcism(TheTerminal()),
                    Description = "Contract: what the spirit at the pentagram needs to be banished."
                },
                new MenuEntry
                {
                    Label = "DEFUSAL",
                    Click = () => LguContracts.Defusal(TheTerminal()),
                    Description = "Contract: the bomb's serial number in, the wire order out."
                },
                new MenuEntry
                {
                    Label = "DATA RETRIEVAL",
                    Click = () => LguContracts.DataRetrieval(TheTerminal()),
                    Description = "Contract: the laptop's IP address in, then log in on the laptop."
                },
                new MenuEntry
                {
                    Label = "ABOUT",
                    Command = "lategame",
                    Description = "What the mod has to say about itself."
                }
            ]
        },
        new()
        {
            Plugin = "com.github.zehsteam.SellMyScrap",
            Title = "SELL MY SCRAP",
            Description = "Sell scrap from the ship without carrying it to the counter.",
            Claims =
            [
                "sell", "sell amount", "sellamount", "sell quota", "sellquota",
                "sell all", "sellall", "sell item", "sellitem", "sell list", "selllist",
                "view overtime", "viewovertime", "view scrap",
                "viewscrap", "view all scrap", "viewallscrap"
            ],
            Page = SellMyScrapPages.Menu
        },
        new()
        {
            Plugin = "GJ.ScrapBank",
            Title = "SCRAP BANK",
            Description = "Put scrap in the bank as money, and sell from it.",
            Claims = [],
            Owns = ScrapBankPages.Owns,
            Page = ScrapBankPages.Menu
        },
        new()
        {
            Plugin = "NoteBoxz.SelectableInteriors",
            Title = "INTERIORS",
            Description = "Pick the interior the next moon will have.",
            Claims = [],
            Owns = SelectableInteriorsPage.Owns,
            Page = () => SelectableInteriorsPage.Build(TheTerminal())
        },
        new()
        {
            Plugin = "cucumis.lethalrpg",
            Title = "LETHAL RPG",
            Description = "Spend XP on upgrades for your body and your tools.",
            Claims = ["rpg"],
            Page = LethalRpgPages.Menu
        },
        new()
        {
            Plugin = "mattymatty.LobbyControl",
            Title = "LOBBY",
            Description = "Open or close the lobby to new players, and save or load the game. Host only.",
            Claims = ["lobby"],
            Entries =
            [
                new MenuEntry { Label = "STATUS", Command = "lobby status", Description = "Whether the lobby is open, who can see it, and the save file." },
                new MenuEntry { Label = "OPEN", Command = "lobby open", Description = "Let new players join. Only in orbit." },
                new MenuEntry { Label = "CLOSE", Command = "lobby close", Description = "Keep new players out. Only in orbit." },
                new MenuEntry { Label = "PUBLIC", Command = "lobby public", Description = "Anyone can find the lobby." },
                new MenuEntry { Label = "FRIENDS ONLY", Command = "lobby friend", Description = "Only Steam friends can find the lobby." },
                new MenuEntry { Label = "INVITE ONLY", Command = "lobby private", Description = "Only invited players can join." },
                new MenuEntry
                {
                    Label = "RENAME",
                    Description = "Give the lobby a new name.",
                    Click = () => Answers.Typed(TheTerminal(), "RENAME LOBBY",
                        "Type the lobby's new name, then Enter.", "lobby rename ", "RENAME", 40)
                },
                new MenuEntry { Label = "AUTOSAVE", Command = "lobby autosave", Description = "Switch saving the game on its own on or off." },
                new MenuEntry
                {
                    Label = "SAVE",
                    Description = "Save the game under a name.",
                    Click = () => Answers.Typed(TheTerminal(), "SAVE GAME",
                        "Type a name for the save, then Enter.", "lobby save ", "SAVE", 30)
                },
                new MenuEntry
                {
                    Label = "LOAD",
                    Description = "Load a saved game into this lobby.",
                    Click = () => Answers.Typed(TheTerminal(), "LOAD GAME",
                        "Type the name of the save to load, then Enter. What is not saved is lost.",
                        "lobby load ", "LOAD", 30)
                },
                new MenuEntry
                {
                    Label = "SWITCH SAVE",
                    Description = "Change which save file the game writes to, without loading it.",
                    Click = () => Answers.Typed(TheTerminal(), "SWITCH SAVE",
                        "Type the name of the save file to use from now on, then Enter.",
                        "lobby switch ", "SWITCH", 30)
                },
                new MenuEntry
                {
                    Label = "DROP ALL",
                    Description = "Everyone drops everything they hold.",
                    Click = () => Answers.AskFirst(TheTerminal(), "DROP ALL",
                        "Make every player drop everything they hold?", "DROP ALL", "lobby dropall")
                },
                new MenuEntry
                {
                    Label = "CLEAR",
                    Description = "Reset this lobby to an empty game.",
                    Click = () => Answers.AskFirst(TheTerminal(), "CLEAR LOBBY",
                        "Reset this lobby to an empty game? Everything not saved is lost.",
                        "CLEAR", "lobby clear")
                }
            ]
        },
        new()
        {
            Plugin = "com.seeya.operator",
            Title = "CASSETTES",
            Description = "Play, save and delete what the camcorder recorded.",
            Claims =
            [
                "ohelp", "cassettes", "play", "stop", "save", "delete",
                "slow", "normal", "fast", "turbo", "pause", "resume", "volume",
                "transfer"
            ],
            Entries =
            [
                new MenuEntry { Label = "SAVED CASSETTES", Command = "cassettes", Description = "Every saved cassette, with its ID, value, date and length." },
                new MenuEntry
                {
                    Label = "PLAY",
                    Description = "Play a cassette on the terminal, by its ID.",
                    Click = () => Answers.Typed(TheTerminal(), "PLAY",
                        "Type the cassette's ID, then Enter.", "play ", "PLAY", 20)
                },
                new MenuEntry { Label = "STOP", Command = "stop", Description = "Stop playing." },
                new MenuEntry { Label = "PAUSE", Command = "pause", Description = "Pause playing." },
                new MenuEntry { Label = "RESUME", Command = "resume", Description = "Go on playing." },
                new MenuEntry
                {
                    Label = "SPEED",
                    Description = "Play slower or faster.",
                    Click = () =>
                    {
                        // Looked up once per click and captured, so all four speed buttons share
                        // this terminal instead of searching again.
                        Terminal terminal = TheTerminal();
                        Window window = new() { Title = "SPEED", Text = "How fast the cassette plays." };
                        // Each foreach iteration has its own speed variable, so each button's
                        // closure sends its own word. The label is the upper-case form, while the
                        // word is sent in lower case as written here.
                        foreach (string speed in new[] { "slow", "normal", "fast", "turbo" })
                            window.Buttons.Add(new ToolButton
                            {
                                Label = speed.ToUpperInvariant(),
                                Click = () => Answers.Run(terminal, "SPEED", speed, ask: false)
                            });
                        // Shown only after all four buttons have been added to the window.
                        Window.Show(window);
                    }
                },
                new MenuEntry
                {
                    Label = "VOLUME",
                    Description = "How loud the cassette plays, 0 to 100.",
                    Click = () => Answers.Typed(TheTerminal(), "VOLUME",
                        "Type the volume, 0 to 100, then Enter.", "volume ", "SET", 3)
                },
                new MenuEntry
                {
                    Label = "SAVE",
                    Description = "Keep a cassette in the library, by its ID.",
                    Click = () => Answers.Typed(TheTerminal(), "SAVE CASSETTE",
                        "Type the cassette's ID, then Enter.", "save ", "SAVE", 20)
                },
                new MenuEntry
                {
                    Label = "DELETE",
                    Description = "Take a cassette out of the library, by its ID.",
                    Click = () => Answers.Typed(TheTerminal(), "DELETE CASSETTE",
                        "Type the ID of the cassette to delete, then Enter.", "delete ", "DELETE", 20)
                },
                new MenuEntry { Label = "TRANSFER", Command = "transfer", Description = "Move what is playing onto the ship's monitor, where that is possible." }
            ]
        },
        new()
        {
            Plugin = "com.y4ngz.company",
            Title = "CONTRACTED",
            Description = "The contract on every moon, and Field Support for the Defuse contract.",
            Claims = ["contractlist", "defuse", "fieldsupport", "field support"],
            Entries =
            [
                new MenuEntry
                {
                    // Uses Open rather than Command or Click, so choosing it leads to the MenuPage
                    // that Contracts.Page returns, the same way a group entry leads to PageOf.
                    Label = "CONTRACT LIST",
                    Open = () => Contracts.Page(TheTerminal()),
                    Description = "Every moon with its contract. MOONS shows them too."
                },
                new MenuEntry
                {
                    Label = "FIELD SUPPORT",
                    Click = () => FieldSupport.Show(TheTerminal()),
                    Description = "Contracted's own Defuse: what the crew sees on the briefcase in, the cut order and code out. Contracted uses LGU's Defusal instead while LGU is installed."
                }
            ]
        },
        new()
        {
            Plugin = "gavin.shipcomputerassistant",
            Title = "CREW MONITOR",
            Description = "Health, place, weight and held item of every crew member.",
            Claims = ["crew", "crew upgrade", "crew monitoring", "buy crew monitor", "status"],
            Entries =
            [
                new MenuEntry { Label = "CREW STATUS", Command = "crew", Description = "How every crew member is doing. Needs the software installed." },
                new MenuEntry { Label = "BUY THE SOFTWARE", Command = "crew upgrade", Description = "Install Crew Monitoring Software on the ship, for credits." }
            ]
        },
        new()
        {
            Plugin = "thej01.lc.TerminalSeedPicker",
            Title = "SEED PICKER",
            Description = "See or set the seed the next moon is built from.",
            Claims = ["seed", "get seed", "set seed", "random seed"],
            Entries =
            [
                new MenuEntry { Label = "GET SEED", Command = "get seed", Description = "Show the seed of the moon you are on. Only after landing." },
                new MenuEntry { Label = "RANDOM SEED", Command = "random seed", Description = "Set a completely random seed for the next moon. Only in orbit." },
                new MenuEntry
                {
                    Label = "SET SEED",
                    Description = "Type a seed for the next moon, text or numbers. Only in orbit.",
                    Click = () => Answers.Typed(TheTerminal(), "SET SEED",
                        "Type the seed for the next moon, text or numbers, then Enter.",
                        "set seed ", "SET", 40)
                }
            ]
        }
    };

    // Vanilla's own main page topics, and the other commands it lists.
    private static readonly HashSet<string> VanillaMain =
        new()
        {
            "moons", "store", "bestiary", "storage", "other"
        };

    /// <summary>
    /// Read by IsVanillaOther and VanillaCommands, together with VanillaMain.
    /// </summary>
    private static readonly HashSet<string> VanillaOther =
        new()
        {
            "view monitor", "switch", "ping", "flash", "transmit", "scan"
        };

    /// <summary>
    /// Stands in for a null OnlyIfRegistered in PageOf, so Contains can run without a null check.
    /// </summary>
    private static readonly string[] None = [];

    /// <summary>
    /// Searched anew on each call. Because the lambdas in the static arrays call it only when
    /// clicked, the lookup happens at click time, not when the arrays are initialized. If no
    /// Terminal is in the scene, Unity returns null.
    /// </summary>
    private static Terminal TheTerminal() => UnityEngine.Object.FindObjectOfType<Terminal>();

    // The plugin singles whose plugin is loaded, then the singles among the registered
    // words that no present group claims, under the word as registered.
    internal static IEnumerable<MenuEntry> SinglesAmong(IEnumerable<string> registered)
    {
        // Plugin singles come first and depend only on their plugin being loaded, not on the
        // registered words; the shared instances are yielded, not copies.
        foreach (KeyValuePair<string, MenuEntry> single in PluginSingles)
            if (Chainloader.PluginInfos.ContainsKey(single.Key))
                yield return single.Value;
        // Plain singles follow, in array order.
        foreach (MenuEntry entry in Singles)
        {
            // Normalized only for the Claims check; the match against registered words below uses
            // the raw Command.
            string key = Commands.Normalize(entry.Command);
            // Present is re-evaluated for each single. With the group that claims "probe" loaded,
            // WEATHER PROBE is skipped even if "probe" is registered. No group claims "ship",
            // "merge" or "revive", so those depend only on registration.
            if (Present().Any(group => group.Claims.Contains(key))) continue;
            // Case-insensitive, first match wins, and the word is kept as registered. A registered
            // "Ship" gives an entry whose Command is "Ship". The registered sequence is enumerated
            // once per remaining single.
            string word = registered.FirstOrDefault(command =>
                string.Equals(command, entry.Command, StringComparison.OrdinalIgnoreCase));
            // A single with no registered match is dropped. The new entry copies only the label,
            // description and command.
            if (word != null)
                yield return new MenuEntry
                {
                    Label = entry.Label,
                    Description = entry.Description,
                    Command = word
                };
        }
    }

    /// <summary>
    /// Falls back to Prefill when Command is null, and to an empty word when both are null, before
    /// normalizing and testing against the main topics.
    /// </summary>
    internal static bool IsVanillaMain(MenuEntry entry) =>
        VanillaMain.Contains(Commands.Normalize(entry.Command ?? entry.Prefill ?? ""));
    /// <summary>
    /// Same fallback as IsVanillaMain, tested against the words from vanilla's other page.
    /// </summary>
    internal static bool IsVanillaOther(MenuEntry entry) =>
        VanillaOther.Contains(Commands.Normalize(entry.Command ?? entry.Prefill ?? ""));

    /// <summary>
    /// All words counted as vanilla: main topics, other-page words, both Unexplained keywords and
    /// "help". The Unexplained keywords are included whether or not the terminal has them.
    /// </summary>
    internal static IEnumerable<string> VanillaCommands() => VanillaMain
        .Concat(VanillaOther)
        .Concat(Unexplained.Select(entry => entry.Command))
        .Concat(["help"]);

    /// <summary>
    /// True for fixed hidden words, single aliases, and any word a loaded group claims or owns. For
    /// example, "mergescrap" is always hidden, while "sell" is hidden only while its group's plugin
    /// is loaded. Keywords of the singles themselves, such as "ship", are not hidden here.
    /// </summary>
    internal static bool IsHidden(string command)
    {
        // A null command is treated as an empty word and then normalized, like the words it is
        // compared with.
        string key = Commands.Normalize(command ?? "");
        // Owns runs only for groups whose plugin is present, and only after Claims fails for that
        // group.
        return Hidden.Contains(key) || SingleAliases.Contains(key)
               || Present().Any(group => group.Claims.Contains(key)
                                         || (group.Owns?.Invoke(key) ?? false));
    }

    /// <summary>
    /// Lists only the Unexplained entries whose Command equals some keyword's word exactly,
    /// case-sensitively. If the terminal's node collection or its keyword array is null, nothing is
    /// yielded.
    /// </summary>
    internal static IEnumerable<MenuEntry> UnexplainedFor(Terminal terminal)
    {
        TerminalKeyword[] keywords = terminal.terminalNodes != null ? terminal.terminalNodes.allKeywords : null;
        if (keywords == null) yield break;
        // Null keywords in the array are skipped rather than compared.
        foreach (MenuEntry entry in Unexplained)
            if (keywords.Any(keyword => keyword != null
                                        && keyword.word == entry.Command))
                yield return entry;
    }

    // One entry per group whose plugin is loaded, opening the group's page.
    internal static IEnumerable<MenuEntry> GroupEntries()
    {
        // Present is evaluated when enumeration starts, so a caller that enumerates again sees the
        // current set of loaded plugins.
        foreach (Group group in Present())
        {
            // The page is not built here. Open calls PageOf each time it runs, so entries that
            // depend on registration are checked again on every open.
            yield return new MenuEntry
            {
                Label = group.Title,
                Description = group.Description,
                Open = () => PageOf(group)
            };
        }
    }

    private static MenuPage PageOf(Group group)
    {
        // A group's own page builder takes priority; Entries and OnlyIfRegistered are then
        // ignored.
        if (group.Page != null) return group.Page();

        // Same lookup as TheTerminal, done once per page build and shared by MenuLook and
        // InWindows below.
        Terminal terminal = UnityEngine.Object.FindObjectOfType<Terminal>();
        // Navigator.MenuLook receives a fresh page titled after the group, and the entries are
        // added to the page it returns.
        MenuPage page = Navigator.MenuLook(terminal, new MenuPage { Title = group.Title });
        // Keeps the order of Entries, so dropped entries leave no gap.
        foreach (MenuEntry entry in group.Entries)
        {
            // Entries that use Click or Open have a null Command. Contains(null) is false for
            // these lists, so such entries are always added as they are.
            if (!(group.OnlyIfRegistered ?? None).Contains(entry.Command))
            {
                // The shared entry instance is added, with its Click or Open intact.
                page.Entries.Add(entry);
                continue;
            }
            // Shown only while its command is registered, under the word as registered.
            string registered = InteractiveTerminal.Registered(entry.Command);
            // Null means the command is not registered, and the entry is left out. If "contracts"
            // is missing, for example, CONTRACTS does not appear.
            if (registered != null)
            {
                // The copy carries only the label, description and command. Every entry listed in
                // OnlyIfRegistered in the table above is a Command-only entry, so nothing else is
                // dropped.
                page.Entries.Add(new MenuEntry
                {
                    Label = entry.Label,
                    Description = entry.Description,
                    Command = registered
                });
            }
        }
        // The finished page goes through Answers.InWindows with the terminal, and its result is
        // what Open receives.
        return Answers.InWindows(terminal, page);
    }

    /// <summary>
    /// Where keeps the order of Groups and is re-run on every call, since the query is not cached.
    /// </summary>
    private static IEnumerable<Group> Present() =>
        Groups.Where(group => Chainloader.PluginInfos.ContainsKey(group.Plugin));
}
