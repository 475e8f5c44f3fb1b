/*
 * Works the vanilla pages as a player would, by clicks and typed words. The pages covered are
 * moons routing, typed orders and their confirmation, the decoration rotation, storage, scan in
 * orbit and on a moon, logs, the bestiary and its NEW marks, and the status clock. Each test
 * checks game state or which text is shown and hidden.
 */
using System.Linq;
using Xunit;

namespace ClickableTerminal.Tests;

// J8 to J19: the vanilla pages, worked as a player works them.
public class PageTests
{
    [Fact]
    public void MoonsRoutesTheShipToTheMoonPicked()
    {
        var game = Play.AtMenu();
        game.Do("click MOONS");
        game.Do("click Vow");
        game.Do("click ROUTE");   // a free moon is routed to at once
        Assert.Equal("56 Vow", StartOfRound.Instance.currentLevel.PlanetName);
        Assert.Equal(60, game.Terminal.groupCredits);
    }

    [Fact]
    public void ATypedOrderAsksToConfirmAndCharges()
    {
        var game = Play.AtMenu();
        game.Do("buy shovel");
        Play.Shows(game, "CONFIRM");
        game.Do("confirm");
        // A shovel costs 24 of the 60 starting credits and goes into the dropship.
        Assert.Equal(60 - 24, game.Terminal.groupCredits);
        Assert.Equal(1, game.Terminal.numberOfItemsInDropship);
        game.Do("buy jetpack");
        game.Do("confirm");
        // With 36 credits left, the jetpack's confirm is refused.
        Play.Shows(game, "NOT ENOUGH CREDITS");
    }

    [Fact]
    public void EveryDecorationIsOnSaleAfterTheRotation()
    {
        var game = Play.AtMenu();
        game.Terminal.RotateShipDecorSelection();
        // After the rotation the selection holds every unlockable with a store node that is
        // neither always stocked nor already unlocked.
        int offered = StartOfRound.Instance.unlockablesList.unlockables.Count(u => u.shopSelectionNode != null && !u.alwaysInStock && !u.hasBeenUnlockedByPlayer);
        Assert.Equal(offered, game.Terminal.ShipDecorSelection.Count);
    }

    [Fact]
    public void StorageTakesAThingOut()
    {
        var game = Play.AtMenu();
        game.Do("click STORAGE");
        Play.Shows(game, "Record player");
        game.Do("click Record player");
        // Taking the record player out clears its inStorage flag.
        Assert.False(StartOfRound.Instance.unlockablesList.unlockables.First(u => u.unlockableName == "Record player").inStorage);
    }

    [Fact]
    public void ScanListsTheScrapInTheShipWithItsTotal()
    {
        var game = Play.AtMenu();
        game.Do("scan");
        Play.Shows(game, "Cash register");
        // $255 is the ship's scrap total, and Airhorn, which is not in the ship, is not listed.
        Play.Shows(game, "$255");
        Play.Hides(game, "Airhorn");
    }

    [Fact]
    public void LogsListsTheLogsFoundAndOpensOne()
    {
        var game = Play.AtMenu();
        game.Do("sigurd");
        Play.Shows(game, "Swing of things");
        // Only found logs are listed, and Shady is not among them.
        Play.Hides(game, "Shady");
        game.Do("click Smells here!");
        Play.Shows(game, "lunch");
    }

    [Fact]
    public void BestiaryListsTheScannedCreatures()
    {
        var game = Play.AtMenu();
        game.Do("click BESTIARY");
        Play.Shows(game, "Snare flea");
        Play.Hides(game, "Eyeless dog");
    }

    [Fact]
    public void ABestiaryRowOpensItsFileAndClearsItsNewMark()
    {
        var game = Play.AtMenu();
        game.Do("click BESTIARY");
        // An unread file carries NEW; opening Bracken and closing its window clears the mark.
        Play.Shows(game, "NEW");
        game.Do("click Bracken");
        Play.Shows(game, "Sigurd's danger level: 90%");
        game.Do("click X");
        Play.Hides(game, "NEW");
    }

    [Fact]
    public void TheBestiaryListsEveryFileOrSaysNothingIsScanned()
    {
        var game = Play.AtMenu();
        Settings.ShowAllCreatures.Value = true;
        game.Do("click BESTIARY");
        Play.Shows(game, "Eyeless dog");
        Settings.ShowAllCreatures.Value = false;
        // With ShowAllCreatures off and scannedEnemyIDs emptied, the page has nothing to list.
        game.Terminal.scannedEnemyIDs.Clear();
        game.Do("click MENU");
        game.Do("click BESTIARY");
        Play.Shows(game, "No data collected on wildlife.");
    }

    [Fact]
    public void ScanOnAMoonListsTheScrapStillOutside()
    {
        var game = Play.AtMenu();
        // Two LAND clicks put the ship on the moon, where scan lists the scrap outside, not the
        // ship's.
        game.Do("click LAND");
        game.Do("click LAND");
        game.Do("scan");
        Play.Shows(game, "Airhorn");
        Play.Hides(game, "Cash register");
    }

    [Fact]
    public void TheClockShowsTheMoonsTimeOfDayAndNothingInOrbit()
    {
        Play.Start();
        // In orbit the clock gives null, and only after inShipPhase is cleared does it give a
        // time.
        Assert.Null(StatusPanel.Clock());
        StartOfRound.Instance.inShipPhase = false;
        // normalizedTimeOfDay spans the 18 hours from 6:00 AM to midnight: 1/3 is 6 hours later,
        // noon, and 0.5 is 9 hours later, 3 PM.
        foreach (var (time, shown) in new[] { (0f, "6:00 AM"), (1f / 3, "12:00 PM"), (0.5f, "3:00 PM"), (1f, "12:00 AM") })
        {
            TimeOfDay.Instance.normalizedTimeOfDay = time;
            Assert.Equal(shown, StatusPanel.Clock());
        }
    }
}
