/*
 * Drives Interactive Terminal API applications and Lategame Upgrades' contract windows through
 * clicks, wheel notches, typed words and the BACK and MENU buttons. After each step the tests
 * check credits, game state and drawn text. AtLategameUpgrades gives each test the same start:
 * both mods installed, the menu shown, 1000 credits and the Lategame Upgrades group open.
 */
using Xunit;

namespace ClickableTerminal.Tests;

// J21 and J22: Interactive Terminal API applications worked with the pointer, the wheel, BACK and MENU; Lategame
// Upgrades' group and its contract windows.
public class AppTests
{
    private static Host.Game AtLategameUpgrades()
    {
        var game = With.AtMenu("Interactive Terminal API", "Lategame Upgrades");
        // Credits are set before the group opens, so the store purchase in the first test can be
        // paid: 1000 less 250 for Better Scanner's first level leaves the 750 asserted below.
        game.Terminal.groupCredits = 1000;
        game.Do("click MODS");
        game.Do("click LATEGAME UPGRADES");
        return game;
    }

    /// <summary>
    /// True while the manager's singleton is set; the tests read null after BACK or MENU as the app
    /// having ended.
    /// </summary>
    private static bool Running() => InteractiveTerminalAPI.UI.InteractiveTerminalManager.Instance != null;

    [Fact]
    public void AnAppsEntriesAreClickedItsPagesWheeledAndBackEndsIt()
    {
        var game = AtLategameUpgrades();
        game.Do("click UPGRADE STORE");
        Play.Shows(game, "Page 1/2");
        game.Do("click Better Scanner");
        Assert.Equal(750, game.Terminal.groupCredits);
        Play.Shows(game, "Bought Better Scanner level 1.");
        // A wheel notch of -1 moves the store from page 1 to page 2.
        game.Do("wheel -1");
        Play.Shows(game, "Page 2/2");
        game.Do("click BACK");
        Assert.False(Running());
        // BACK leaves the app on the group's own page, not on the main menu as MENU does in the
        // next test.
        Play.Shows(game, "> LATEGAME UPGRADES");
    }

    [Fact]
    public void TheWheelTurnsACounterAndMenuEndsTheAppAndGoesHome()
    {
        var game = AtLategameUpgrades();
        // With apps kept out of a window, STATUS is not among the drawn text once the app opens.
        Settings.AppsInWindow.Value = false;
        game.Do("click EXTEND DEADLINE");
        Play.Hides(game, "STATUS");
        game.Do("click Days: 1");
        // The wheel changes the selected Days counter, and Confirm then applies it, leaving 5 days
        // to the deadline.
        game.Do("wheel 1");
        game.Do("click Confirm");
        Assert.Equal(5, TimeOfDay.Instance.daysUntilDeadline);
        game.Do("click MENU");
        Assert.False(Running());
        Play.Shows(game, "MAIN MENU");
    }

    [Fact]
    public void TheContractsAnswersAreShownInTheirWindows()
    {
        var game = AtLategameUpgrades();
        game.Do("click EXORCISM");
        game.Do("click Lilith");
        Play.Shows(game, "To banish this spirit, place on the pentagram:");
        game.Do("click CLOSE");
        game.Do("click DEFUSAL");
        game.Do("A12");
        Play.Shows(game, "CUT THE WIRES IN THE FOLLOWING ORDER:");
        game.Do("click OK");
        game.Do("demon");
        Play.Shows(game, "Which spirit is it?");
    }
}
