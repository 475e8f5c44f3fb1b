// Stand-in for Lategame Upgrades (malco): its Interactive Terminal API applications (the `lgu` upgrade store in two
// pages, `contracts`, and `extend deadline` with a counter of days) while that API is installed, and its words for the
// contracts: `demon` and `demon <name>` for the exorcism, `lookup <serial>` for the defusal, `bruteforce <ip>` for the
// data retrieval; and `lategame`, `interns` (a dead player's place taken by an intern, for credits), `atk` (the
// Discombobulator stuns the creatures outside, then charges) and `cd` (how long it still charges).
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using GameNetcodeStuff;
using InteractiveTerminalAPI.UI;
using StandIns;
using UnityEngine;

namespace MoreShipUpgrades
{
    [BepInPlugin("com.malco.lethalcompany.moreshipupgrades", "Lategame Upgrades", "3.12.0")]
    public class LategameUpgradesPlugin : BaseUnityPlugin
    {
        internal static readonly Dictionary<string, int> Levels = new Dictionary<string, int>();
        internal static string Contract;
        private static readonly string[] Demons = { "Baal", "Lilith", "Astaroth" };
        private static readonly string[] Rite = { "Candle", "Salt", "Bell", "Bone", "Mirror" };
        private const int InternPrice = 1000;
        private const float StunSeconds = 7f, ChargeSeconds = 120f;
        private static float charged;

        private void Awake()
        {
            Levels.Clear();
            Contract = null;
            charged = 0f;
            Words.OnTerminal(this, terminal =>
            {
                if (Chainloader.PluginInfos.ContainsKey("WhiteSpike.InteractiveTerminalAPI"))
                {
                    InteractiveTerminalManager.RegisterApplication<UpgradeStore>("lgu");
                    InteractiveTerminalManager.RegisterApplication<ContractsApplication>("contracts");
                    InteractiveTerminalManager.RegisterApplication<ExtendDeadline>("extend deadline");
                }
                Words.Add(terminal, "demon", typed =>
                {
                    string name = Demons.FirstOrDefault(demon => demon.ToLowerInvariant() == Words.Rest(typed).ToLowerInvariant());
                    if (name == null) return "There is no known data on that demon. The known ones are:\n" + string.Join("\n", Demons);
                    int at = System.Array.IndexOf(Demons, name);
                    return "To banish this spirit, place on the pentagram:\n" + string.Join("\n", Enumerable.Range(0, 3).Select(step => "* " + Rite[(at + step * 2) % Rite.Length]));
                });
                Words.Add(terminal, "lookup", typed =>
                {
                    string serial = Words.Rest(typed).ToUpperInvariant();
                    if (serial.Length == 0) return "YOU MUST ENTER A SERIAL NUMBER TO LOOK UP.";
                    string[] wires = { "RED", "GREEN", "BLUE" };
                    int turn = serial.Where(char.IsDigit).Sum(digit => digit - '0');
                    return "CUT THE WIRES IN THE FOLLOWING ORDER:\n" + string.Join("\n", Enumerable.Range(0, 3).Select(at => wires[(turn + at) % 3]));
                });
                Words.Add(terminal, "bruteforce", typed => Words.Rest(typed).Length == 0 ? "Type the laptop's IP address after bruteforce."
                    : "Connected to " + Words.Rest(typed) + ".\nUsername: admin\nPassword: " + string.Concat(Words.Rest(typed).Where(char.IsDigit).Reverse()));
                Words.Add(terminal, "lategame", typed => "Lategame Upgrades: upgrades for the ship and the crew, and contracts.\nType lgu for the store.");
                Words.Add(terminal, "interns", typed =>
                {
                    PlayerControllerB dead = Object.FindObjectsOfType<PlayerControllerB>().FirstOrDefault(player => player.isPlayerDead);
                    if (dead == null) return "No one on the crew is dead. Interns replace the dead.";
                    if (terminal.groupCredits < InternPrice) return "An intern costs $" + InternPrice + ".";
                    terminal.groupCredits -= InternPrice;
                    // Only the dead flag is cleared here, and the player is not respawned.
                    // Lategame Upgrades' intern revives the player and brings them back to the
                    // ship.
                    dead.isPlayerDead = false;
                    return "An intern takes " + dead.playerUsername + "'s place.";
                });
                Words.Add(terminal, "atk", typed =>
                {
                    if (!Levels.ContainsKey("Discombobulator")) return "You need the Discombobulator.";
                    if (Time.time < charged) return Charging();
                    charged = Time.time + ChargeSeconds;
                    // Every live creature outside is stunned here, however far it is from the
                    // ship, for a fixed seven seconds. Lategame Upgrades stuns only the creatures
                    // within range of the ship.
                    var outside = RoundManager.Instance.SpawnedEnemies.Where(enemy => enemy != null && enemy.isOutside && !enemy.isEnemyDead).ToList();
                    foreach (EnemyAI enemy in outside) enemy.stunNormalizedTimer = StunSeconds;
                    return "Stunned " + outside.Count + " creatures nearby.";
                });
                Words.Add(terminal, "cd", typed => Time.time < charged ? Charging() : "The Discombobulator is ready.");
            });
        }

        private static string Charging() => "The Discombobulator is charging: " + Mathf.CeilToInt(charged - Time.time) + " seconds left.";
    }

    /// <summary>The upgrade store: two pages of upgrades, each submitted to buy a level.</summary>
    public class UpgradeStore : InteractiveTerminalApplication
    {
        private static readonly (string name, int price)[][] Upgrades =
        {
            new[] { ("Night Vision", 300), ("Better Scanner", 250), ("Discombobulator", 450) },
            new[] { ("Back Muscles", 400), ("Stimpack", 350) },
        };

        public override void Initialization() => Show(Upgrades.Select((upgrades, at) => new BoxedScreen
        {
            Title = "Upgrade store",
            Menu = new CursorMenu { elements = upgrades.Select(upgrade => new CursorElement { Name = upgrade.name + "  $" + upgrade.price, Action = () => Buy(upgrade.name, upgrade.price) }).ToArray() },
        }).ToArray());

        private void Buy(string name, int price)
        {
            if (terminal.groupCredits < price) { currentScreen.Text = "Not enough credits for " + name + "."; return; }
            terminal.groupCredits -= price;
            LategameUpgradesPlugin.Levels[name] = (LategameUpgradesPlugin.Levels.TryGetValue(name, out int level) ? level : 0) + 1;
            currentScreen.Text = "Bought " + name + " level " + LategameUpgradesPlugin.Levels[name] + ".";
        }
    }

    public class ContractsApplication : InteractiveTerminalApplication
    {
        public override void Initialization() => Show(new BoxedScreen
        {
            Title = "Contracts",
            Text = LategameUpgradesPlugin.Contract == null ? "No contract taken." : "Current contract: " + LategameUpgradesPlugin.Contract,
            Menu = new CursorMenu { elements = new[] { "Exorcism", "Defusal", "Data retrieval" }.Select(kind => new CursorElement
            {
                Name = kind, Action = () => currentScreen.Text = "Current contract: " + (LategameUpgradesPlugin.Contract = kind),
            }).ToArray() },
        });
    }

    /// <summary>Days bought before the deadline, counted up and down, then confirmed.</summary>
    public class ExtendDeadline : InteractiveTerminalApplication
    {
        private const int PerDay = 100;

        public override void Initialization()
        {
            var days = new CursorCounterElement { Name = "Days", Counter = 1, Least = 1, Most = 3 };
            Show(new BoxedScreen
            {
                Title = "Extend deadline",
                Text = "$" + PerDay + " a day.",
                Menu = new CursorMenu { elements = new CursorElement[] { days, new CursorElement { Name = "Confirm", Action = () => Extend(days.Counter) } } },
            });
        }

        private void Extend(int days)
        {
            if (terminal.groupCredits < days * PerDay) { currentScreen.Text = "Not enough credits for " + days + " days."; return; }
            terminal.groupCredits -= days * PerDay;
            TimeOfDay.Instance.daysUntilDeadline += days;
            currentScreen.Text = "The deadline is " + TimeOfDay.Instance.daysUntilDeadline + " days away.";
        }
    }
}
