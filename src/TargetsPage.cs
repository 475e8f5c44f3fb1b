using System;
using System.Collections.Generic;
using System.Linq;
using ClickableTerminal.Patches;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;

namespace ClickableTerminal
{
    // The RADAR, on the ship's monitor: the radar camera's own picture, and controls for who it is trained on, what the
    // boosters do, the teleporter and the map on the terminal. A name of two letters or fewer cannot be switched to by word.
    internal static class TargetsPage
    {
        /// <summary>
        /// The radar commands whose results this page shows.
        /// </summary>
        internal static bool Handles(string verb) => verb == "switch" || verb == "ping" || verb == "flash";

        // One watchable thing, by where it sits in radarTargets: the number radar commands switch to.
        private class Seen
        {
            internal int Index;
            internal string Name;
            internal string Word;       // what "switch <word>" takes: the name's first word, unless too short to mean anything
            internal bool Dead;
            internal RadarBoosterItem Item;    // null for a crewmate
        }

        // MONITOR: the radar camera's picture, with its controls beside it. Typing a code sends it as a command.
        internal static MenuPage MonitorPage(Terminal terminal)
        {
            // Without a round, a radar, a camera or its texture, there is no page.
            var radar = StartOfRound.Instance != null ? StartOfRound.Instance.mapScreen : null;
            // The map camera is preferred, and cam is used when it is missing.
            var camera = radar == null ? null : radar.mapCamera != null ? radar.mapCamera : radar.cam;
            if (camera == null || camera.targetTexture == null)
                return null;   // no ship, no radar to show
            return new MenuPage
            {
                Title = "MONITOR", Subtitle = "Type a door's or trap's code from the map, then Enter",
                Picture = camera.targetTexture, Camera = camera,
                Extra = () => Controls(terminal, radar),
                LivePanels = true,
                Send = code => { code = (code ?? "").Trim(); if (code.Length > 0) Commands.Ask(terminal, code); }
            };
        }

        // The monitor's own choices: who it watches, ping and flash for a booster, the teleporter, and the map on the terminal.
        // The teleporter is the first one that is not the inverse one.
        private static Detail Controls(Terminal terminal, ManualCameraRenderer radar)
        {
            // The panel is rebuilt after each command, so it shows the new target and state.
            void Ask(string command)
            {
                Commands.Ask(terminal, command);
                Navigator.Rebuild(terminal);
            }
            var seen = Watchable(radar);
            var boosters = Boosters(radar);
            // Null when the radar is on a target that is not listed, such as an empty name.
            var current = seen.FirstOrDefault(each => each.Index == radar.targetTransformIndex);
            var detail = new Detail { Title = "RADAR" };
            var group = detail.Group("WATCHING");
            if (seen.Count > 0)
            {
                // Who it is on is the button itself, and it opens what can be switched to without typing it.
                var index = Mathf.Max(0, seen.IndexOf(current));
                // Wraps around: from the first of three it goes to the third. With no current
                // target, IndexOf gives -1, which Max raises to 0.
                var before = seen[(index - 1 + seen.Count) % seen.Count];
                // ">" sends a bare "switch", but going back has to name the previous target by
                // word. So "<" is off when that target has no word.
                group.Add(new ToolButton { Label = "<", Narrow = true, Off = before.Word == null || seen.Count < 2, Click = () => Ask("switch " + before.Word) });
                group.Add(new ToolButton { Label = current != null ? current.Name : "-", Active = true, Click = () => CrewWindow(terminal) });
                group.Add(new ToolButton { Label = ">", Narrow = true, Off = seen.Count < 2, Click = () => Ask("switch") });
            }
            var item = current != null ? current.Item : null;
            if (boosters.Count > 0)
            {
                // Taken when the panel is built, and -1 with no current target.
                var targetIndex = current != null ? current.Index : -1;
                var actions = detail.Group(null);
                actions.Add(new ToolButton { Label = "PING", Off = item == null, Click = () => { radar.PingRadarBooster(targetIndex); Navigator.Rebuild(terminal); } });
                // Flashing also needs the booster's radar enabled and its cooldown run out.
                actions.Add(new ToolButton { Label = "FLASH", Off = item == null || !item.radarEnabled || !FlashReady(item), Click = () => { radar.FlashRadarBooster(targetIndex); Navigator.Rebuild(terminal); } });
            }
            // Only the ordinary teleporter is offered here. Without one, the button offers it from
            // the store instead.
            var teleporter = ShipWatch.Teleporters.FirstOrDefault(each => each != null && !each.isInverseTeleporter);
            // A teleporter without a button trigger counts as ready.
            var ready = teleporter != null && (teleporter.buttonTrigger == null || teleporter.buttonTrigger.interactable);
            detail.Group(null).Add(new ToolButton
            {
                Label = teleporter != null && !ready ? "CHARGING" : "TELEPORT", Off = teleporter != null && !ready,
                Click = () =>
                {
                    if (teleporter == null) { StorePage.OfferUpgrade(terminal, "Teleporter", "The ship has no teleporter. It is sold in the store, with the ship upgrades."); return; }
                    teleporter.PressTeleportButtonOnLocalClient();
                    Navigator.Rebuild(terminal);    // the button now shows it charging
                }
            });
            // The map on the terminal's own screen, switched with the game's "view monitor".
            var onTerminal = terminal.displayingPersistentImage != null;
            // "view monitor" toggles the map, so the same command turns it on and off.
            detail.Group("TERMINAL").Add(new ToolButton { Label = "MAP: " + (onTerminal ? "ON" : "OFF"), Active = onTerminal, Click = () => Ask("view monitor") });
            return detail;
        }

        // RadarBoosterItem.flashCooldown: a booster can flash once it is below zero.
        private static readonly System.Reflection.FieldInfo FlashCooldown = AccessTools.Field(typeof(RadarBoosterItem), "flashCooldown");
        /// <summary>
        /// When the field cannot be found, flashing is never held back here. The field must hold a
        /// float, or the unboxing throws.
        /// </summary>
        private static bool FlashReady(RadarBoosterItem item) => FlashCooldown == null || (float)FlashCooldown.GetValue(item) < 0f;

        // WATCH WHO?: everything "switch <word>" accepts, by name; too-short names are shown but cannot be chosen.
        private static void CrewWindow(Terminal terminal)
        {
            // The radar is read again when the window opens, not taken from the panel.
            var radar = StartOfRound.Instance != null ? StartOfRound.Instance.mapScreen : null;
            if (radar == null)
                return;
            var window = new Window { Title = "WATCH WHO?" };
            var crew = window.Group("CREW");
            var onboard = window.Group("RADAR BOOSTERS");
            foreach (var each in Watchable(radar))
            {
                // A null word would send "switch " with nothing after it, so such entries are
                // greyed.
                var word = each.Word;
                (each.Item != null ? onboard : crew).Add(new ToolButton
                {
                    Label = each.Name + (each.Dead ? " (dead)" : ""),
                    Active = each.Index == radar.targetTransformIndex, Off = word == null,   // no usable word: the radar cannot be told
                    Click = () => { Commands.Ask(terminal, "switch " + word); Window.Close(); Navigator.Rebuild(terminal); }
                });
            }
            // Empty groups are dropped, so with no boosters there is no RADAR BOOSTERS heading.
            window.Groups.RemoveAll(group => group.Value.Count == 0);
            window.Buttons.Add(new ToolButton { Label = "BACK", Click = Window.Close });
            Window.Show(window);
        }

        // Crew and boosters together, in radarTargets' own order: the number radar commands switch to is a radarTargets index.
        private static List<Seen> Watchable(ManualCameraRenderer radar) => Players(radar).Concat(Boosters(radar)).OrderBy(each => each.Index).ToList();

        // Crewmates: those still controlled by a player, or dead.
        private static List<Seen> Players(ManualCameraRenderer radar)
        {
            var result = new List<Seen>();
            // A missing target list gives no entries.
            for (var id = 0; radar.radarTargets != null && id < radar.radarTargets.Count; id++)
            {
                var target = radar.radarTargets[id];
                // Non-players, blank names and destroyed targets are left out.
                if (target == null || target.transform == null || target.isNonPlayer || string.IsNullOrWhiteSpace(target.name))
                    continue;
                var player = target.transform.GetComponent<PlayerControllerB>();
                // Players who are neither controlled nor dead are left out.
                if (player != null && (player.isPlayerControlled || player.isPlayerDead))
                    result.Add(new Seen { Index = id, Name = target.name, Word = Word(target.name), Dead = player.isPlayerDead });
            }
            return result;
        }

        // Radar boosters: the named targets that are not players.
        private static List<Seen> Boosters(ManualCameraRenderer radar)
        {
            var result = new List<Seen>();
            for (var id = 0; radar.radarTargets != null && id < radar.radarTargets.Count; id++)
            {
                var target = radar.radarTargets[id];
                if (target == null || target.transform == null || !target.isNonPlayer || string.IsNullOrWhiteSpace(target.name))
                    continue;
                // Item stays null when the transform has no RadarBoosterItem. The window then
                // lists it under crew, and PING and FLASH are off for it.
                result.Add(new Seen
                {
                    Index = id, Name = target.name, Word = Word(target.name),
                    Item = target.transform.GetComponent<RadarBoosterItem>()
                });
            }
            return result;
        }

        // The first word of a name, or nothing when it has two letters or fewer.
        private static string Word(string name)
        {
            // Splits on single spaces only. An empty or blank name gives "", and "AB CD" gives
            // "AB", both too short, so null.
            var word = (name ?? "").Trim().Split(' ')[0];
            return word.Length > 2 ? word : null;
        }
    }
}
