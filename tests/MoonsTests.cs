/*
 * Works the MOONS page: buying a priced moon through its window, RANDOM, the hidden-moon setting
 * and the CAN AFFORD filter. It also covers the risk order and risk sort, a weather note file, and
 * the detail pane's INFO and SIMULATE. Reopen builds the page again through MENU and MOONS, so a
 * changed setting or route shows.
 */
using System.IO;
using Xunit;

namespace ClickableTerminal.Tests;

// J8: the moons page, and the rules it rests on.
public class MoonsTests
{
    private static void Reopen(Host.Game game)
    {
        game.Do("click MENU");
        game.Do("click MOONS");
    }

    [Fact]
    public void APricedMoonIsBoughtThroughItsWindow()
    {
        var game = Play.AtMenu();
        game.Terminal.groupCredits = 1000;
        game.Do("click MOONS");
        game.Do("click Titan");
        // BUY $700 opens the purchase and BUY confirms it: 1000 - 700 leaves 300.
        game.Do("click BUY $700");
        game.Do("click BUY");
        Assert.Equal("8 Titan", StartOfRound.Instance.currentLevel.PlanetName);
        Assert.Equal(300, game.Terminal.groupCredits);
    }

    [Fact]
    public void RandomFliesToAnotherMoonTheCrewCanAfford()
    {
        var game = Play.AtMenu();
        game.Do("click MOONS");
        game.Do("click RANDOM");
        game.Do("click GO");
        // RANDOM picks neither Experimentation nor Titan, which 60 credits cannot pay, and the
        // moon it picks costs nothing, so credits stay at 60.
        Assert.NotEqual("41 Experimentation", StartOfRound.Instance.currentLevel.PlanetName);
        Assert.NotEqual("8 Titan", StartOfRound.Instance.currentLevel.PlanetName);
        Assert.Equal(60, game.Terminal.groupCredits);
    }

    [Fact]
    public void HiddenMoonsShowAsTheSettingSays()
    {
        var game = Play.AtMenu();
        // Never hides both the name and the ??? mark; Mystery shows ???; Always shows the name;
        // AfterOrbit shows it only once the ship has been routed there.
        Settings.ShowHiddenMoons.Value = ShowHidden.Never;
        game.Do("click MOONS");
        Play.Hides(game, "Embrion");
        Play.Hides(game, "???");
        Settings.ShowHiddenMoons.Value = ShowHidden.Mystery;
        Reopen(game);
        Play.Shows(game, "???");
        Settings.ShowHiddenMoons.Value = ShowHidden.Always;
        Reopen(game);
        Play.Shows(game, "Embrion");
        Settings.ShowHiddenMoons.Value = ShowHidden.AfterOrbit;
        Reopen(game);
        Play.Hides(game, "Embrion");
        // 1000 credits so the route to Embrion can be paid before the last reopen.
        game.Terminal.groupCredits = 1000;
        game.Do("route embrion");
        game.Do("confirm");
        Reopen(game);
        Play.Shows(game, "Embrion");
    }

    [Fact]
    public void CanAffordLeavesOutWhatTheCrewCannotPayAndIsCounted()
    {
        var game = Play.AtMenu();
        game.Do("click MOONS");
        game.Do("click SETTINGS");
        game.Do("click CAN AFFORD");
        // The filter count on SETTINGS rises to 1, and Titan, beyond 60 credits, drops out.
        Play.Shows(game, "SETTINGS (1)");
        Play.Hides(game, "Titan");
        game.Do("click CAN AFFORD");
        Play.Shows(game, "Titan");
    }

    [Fact]
    public void RisksRankFromSafeToSWithSignsBetweenAndUnknownLast()
    {
        string[] order = { "Safe", "F", "D-", "D", "D+", "C", "B", "A++", "S", "S+", "Unknown" };
        // Each rank must be strictly below the next, and the message names the pair that fails.
        for (int i = 1; i < order.Length; i++)
            Assert.True(MoonText.RiskRank(order[i - 1]) < MoonText.RiskRank(order[i]), order[i - 1] + " should rank below " + order[i]);
    }

    [Fact]
    public void TheWeatherNoteFileWinsOverTheBuiltInNote()
    {
        string root = Path.Combine(Path.GetTempPath(), "ClickableTerminalTests", System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path.Combine(root, "BepInEx", "config"));
        // The file holds a comment, a Rainy note and a line without '='; the Rainy note is what
        // WEATHER shows.
        File.WriteAllText(Path.Combine(root, "BepInEx", "config", "dev.seldatec.ClickableTerminal.weathers.txt"), "# ours\nRainy = Bring boots.\nbroken line\n");
        // Clears WeatherNotes' private static added field, so no notes held from an earlier game
        // in the process take the place of this folder's file.
        typeof(WeatherNotes).GetField("added", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        var game = Play.Start(root);
        game.Do("help");
        game.Do("click MOONS");
        game.Do("click Vow");
        game.Do("click WEATHER #3");
        Play.Shows(game, "Bring boots.");
    }

    [Fact]
    public void ARiskHeaderClickSortsTheMoonsByRisk()
    {
        var game = Play.AtMenu();
        game.Do("click MOONS");
        // TitanFirst reads a larger y for Titan than for Assurance as Titan listed first.
        bool TitanFirst() => game.Find("Titan").Value.y > game.Find("Assurance").Value.y;
        // The first click keeps Titan below Assurance, the second puts it above, and the third
        // turns the sort once more.
        game.Do("click RISK #1");
        Assert.False(TitanFirst());
        game.Do("click RISK #1");
        Assert.True(TitanFirst());
        game.Do("click RISK #1");
    }

    [Fact]
    public void TheDetailPaneOpensTheMoonsInfoAndSimulation()
    {
        var game = Play.AtMenu();
        game.Do("click MOONS");
        game.Do("click Vow");
        game.Do("click INFO");
        Play.Shows(game, "CONDITIONS: Made up for the stand-in world, with rainy weather.");
        game.Do("click X");
        game.Do("click SIMULATE");
        Play.Shows(game, "Smooth landing");
    }
}
