/*
 * Walks the MODS page. It lists entries for seven installed mods and answers their commands in
 * windows and from typed values. It also lists an entry added by another mod through
 * Api.TerminalMenu, one from the ExtraCommands setting, and a command registered with Interactive
 * Terminal API.
 */
using Xunit;

namespace ClickableTerminal.Tests;

// J20 and J32: the MODS page, its groups of commands answered in windows, and the entries other mods and the player add.
public class ModsPageTests
{
    [Fact]
    public void EachInstalledModHasItsEntryAndItsCommandsAnswer()
    {
        var game = With.AtMenu("LobbyControl", "Operator", "Crew Monitor", "TerminalSeedPicker", "ExtraDaysToDeadline", "TooMuchScrap", "WeatherReroll");
        game.Do("click MODS");
        foreach (string entry in new[] { "LOBBY", "CASSETTES", "CREW MONITOR", "SEED PICKER", "BUY EXTRA DAY", "TOO MUCH SCRAP", "WEATHER REROLL" })
            Play.Shows(game, entry);
        game.Do("click BUY EXTRA DAY");
        Play.Shows(game, "Buy one more day before the deadline for $50?");
        game.Do("click CONFIRM");
        // One day bought for $50 shows 4 days left.
        Play.Shows(game, "4 days to the deadline");
        game.Do("click X");
        game.Do("click SEED PICKER");
        game.Do("click SET SEED");
        // Typed while SET SEED waits, 77 becomes the map seed.
        game.Do("77");
        Assert.Equal(77, StartOfRound.Instance.randomMapSeed);
        game.Do("click X");
        game.Do("click BACK");
        game.Do("click LOBBY");
        game.Do("click STATUS #1");
        Play.Shows(game, "Lobby \"Crew lobby\" is open and public.");
    }

    [Fact]
    public void EntriesAddedByAnotherModAndByThePlayerAreListed()
    {
        var game = With.Start();
        // Added before help builds the menu, so the MODS page lists it with its description.
        Api.TerminalMenu.Add("Weather", "forecast", "What the weather will be.");
        Settings.ExtraCommands.Value = "Smells=view smells";
        game.Do("help");
        game.Do("click MODS");
        Play.Shows(game, "What the weather will be.");
        // Smells from the setting is found under UNLISTED, and clicking it runs view smells.
        game.Do("click UNLISTED");
        game.Do("click SMELLS");
        Play.Shows(game, "Nobody will own up to it.");
        // Added is cleared at the end so this entry is not listed in later tests' menus.
        Api.TerminalMenu.Added.Clear();
    }

    [Fact]
    public void ACommandRegisteredWithTheApplicationsApiIsListedAsASingle()
    {
        var game = With.AtMenu("Interactive Terminal API", "ShipInventory");
        game.Do("click MODS");
        game.Do("click SHIP INVENTORY");
        game.Do("click Store Golden cup");
        Play.Shows(game, "Stored Golden cup.");
    }
}
