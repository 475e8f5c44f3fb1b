using System;
using UnityEngine;

namespace ClickableTerminal;

// The status panel beside the terminal's pages: the day, the quota, the scrap on the ship, the
// deadline, the ship and the moon, with the ship's controls under them when the setting allows.
internal static class StatusPanel
{
    /// <summary>The head panel's facts, and what the ship can be told from it.</summary>
    internal static Detail Build(Terminal terminal)
    {
        TimeOfDay time = TimeOfDay.Instance;
        StartOfRound round = StartOfRound.Instance;
        EndOfGameStats record = round != null ? round.gameStats : null;

        Detail panel = new() { Title = "STATUS" };

        if (record != null)
        {
            // daysSpent counts from zero, so the first day shows as Day 1.
            panel.Facts.Add(new Fact { Label = "Day", Value = (record.daysSpent + 1).ToString() });
        }
        if (time != null)
        {
            panel.Facts.Add(new Fact
            {
                Label = "Quota " + (time.timesFulfilledQuota + 1),
                Value = $"${time.quotaFulfilled} / ${time.profitQuota}",
            });
        }
        if (round != null)
        {
            panel.Facts.Add(new Fact { Label = "Scrap on ship", Value = "$" + ScrapOnShip() });
        }
        if (time != null)
        {
            // A negative count shows as "Today".
            int days = Mathf.Max(0, time.daysUntilDeadline);
            panel.Facts.Add(new Fact
            {
                Label = "Deadline",
                Value = days switch { 0 => "Today", 1 => "1 day", _ => days + " days" },
            });
        }
        if (round != null)
        {
            panel.Facts.Add(new Fact
            {
                Label = "Ship",
                Value = round.inShipPhase ? "In orbit" : round.shipHasLanded ? "Landed" : "Flying",
            });

            if (round.currentLevel != null)
            {
                LevelWeatherType weather = round.currentLevel.currentWeather;
                panel.Facts.Add(new Fact { Label = "Moon", Value = MoonsPage.NameOf(round.currentLevel) });
                panel.Facts.Add(new Fact { Label = "Weather", Value = Tint.Weather(weather) });
            }
        }

        if (record != null)
        {
            panel.Facts.Add(new Fact { Label = "Deaths", Value = record.deaths.ToString() });
        }

        if (Settings.ShipControls.Value)
        {
            ShipControls.AddTo(panel);
        }

        return panel;
    }

    // In orbit there is no time of day to show.
    /// <summary>The time of day for the head panel, on the moon only.</summary>
    internal static string Clock()
    {
        TimeOfDay time = TimeOfDay.Instance;
        StartOfRound round = StartOfRound.Instance;
        if (time == null || round == null || round.inShipPhase) return null;

        // The day starts at 6:00 (360 minutes) and runs numberOfHours. For example, 0.5 of an
        // 18-hour day is 540 + 360 = 900 minutes, shown as "3:00 PM".
        int minutes = (int)(time.normalizedTimeOfDay
            * (60f * time.numberOfHours)) + 360;
        int h = minutes / 60;
        // Any time at or past 24:00 shows as midnight.
        if (h >= 24) return "12:00 AM";

        string meridiem = h < 12 ? "AM" : "PM";
        // Hour 12 stays 12 and reads PM.
        h = h > 12 ? h % 12 : h;
        return $"{h}:{minutes % 60:00} {meridiem}";
    }

    // Recounted only when scrap has moved or thirty seconds have passed since the last count.
    private static float scrapCounted = -100f;
    private static int scrapOnShip;

    private static int ScrapOnShip()
    {
        if (!ClickableTerminal.Patches.ShipWatch.ScrapMoved
            && Time.unscaledTime - scrapCounted < 30f)
        {
            return scrapOnShip;
        }

        // The flag is cleared before counting, so a move during the count forces the next recount.
        ClickableTerminal.Patches.ShipWatch.ScrapMoved = false;
        scrapCounted = Time.unscaledTime;

        // Every scrap object with any value that lies in the ship, bodies left out.
        int total = 0;
        foreach (GrabbableObject item in UnityEngine.Object.FindObjectsOfType<GrabbableObject>())
        {
            if (item == null || item.itemProperties == null || !item.itemProperties.isScrap) continue;
            // An item must be both in the ship room and in the elevator to count.
            if (item.itemProperties.minValue <= 0 || !item.isInShipRoom || !item.isInElevator) continue;
            if (item is RagdollGrabbableObject) continue;

            // A grenade that has exploded and is to be destroyed no longer counts.
            if (item is StunGrenadeItem grenade && grenade.hasExploded
                && grenade.DestroyGrenade) continue;

            total += item.scrapValue;
        }

        scrapOnShip = total;
        return total;
    }
}
