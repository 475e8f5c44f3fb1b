/*
 * Each test starts a game with Play.AtMenu, drives it through game.Do commands (clicks, keys, pad
 * buttons, wheel, drag, waits and typed lines) and checks the screen text with Play.Shows and
 * Play.Hides. Some tests also change Settings values, connect a DualShock pad or write to the
 * terminal's text before checking.
 */
using Xunit;

namespace ClickableTerminal.Tests;

// J3 to J7: the main menu and its status panel, moving around, the pointer, the controller, game text as pages.
public class MenuTests
{
    [Fact]
    public void MainMenuListsThePagesBesideTheStatusOfTheWorld()
    {
        var game = Play.AtMenu();
        // Page names and status values that a fresh game is expected to show together; MODS must
        // not appear.
        foreach (string entry in new[] { "MOONS", "STORE", "BESTIARY", "STORAGE", "OTHER", "STATUS", "$0 / $130", "3 days", "In orbit", "Experimentation", "$255", "$60" })
            Play.Shows(game, entry);
        Play.Hides(game, "MODS");
    }

    [Fact]
    public void BackReturnsAlongThePathAndComingBackReopensThePageLeft()
    {
        var game = Play.AtMenu();
        game.Do("click BESTIARY");
        Play.Shows(game, "> BESTIARY");
        // BACK steps one page back along the path, here from BESTIARY to the main menu.
        game.Do("click BACK");
        Play.Shows(game, "MAIN MENU");
        game.Do("click STORAGE");
        game.Do("quit");
        game.Do("enter");
        // After quit and enter, the page open when leaving comes back; the next test turns
        // RememberLastPage off to get the main menu instead.
        Play.Shows(game, "> STORAGE");
        game.Do("click MENU");
        Play.Shows(game, "MAIN MENU");
    }

    [Fact]
    public void WithoutRememberLastPageComingBackOpensTheMainMenu()
    {
        var game = Play.AtMenu();
        Settings.RememberLastPage.Value = false;
        game.Do("click STORAGE");
        game.Do("quit");
        game.Do("enter");
        Play.Shows(game, "MAIN MENU");
    }

    [Fact]
    public void WithoutOwnPagesTheGamesScreenComesFirstAndTheSwitchKeyShowsTheMenus()
    {
        var game = Play.AtMenu();
        Settings.OwnPages.Value = false;
        // The short wait comes before checking, so the setting change has time to show on screen.
        game.Do("wait 0.1");
        Play.Hides(game, "STATUS");
        game.Do("key LeftAlt");
        Play.Shows(game, "STATUS");
        game.Do("key LeftAlt");
    }

    [Fact]
    public void OnTheGamesScreenAQuestionIsAPageOfThePathThatBackAndDenyLeave()
    {
        var game = Play.AtMenu();
        Settings.OwnPages.Value = false;
        // Typed commands on the game's own screen: "buy shovel" asks a question, and BACK leaves
        // it for the store page it was asked from.
        game.Do("store");
        game.Do("buy shovel");
        game.Do("click BACK");
        Play.Shows(game, "Welcome to the Company store.");
        game.Do("help");
        game.Do("buy shovel");
        Play.Shows(game, "BACK");
        Play.Shows(game, "MENU");
        // DENY on the question returns to the page before it, the help text, and the game's
        // "Cancelled order." reply is not shown.
        game.Do("deny");
        Play.Shows(game, "To see the list of moons the autopilot can route to.");
        Play.Hides(game, "Cancelled order.");
    }

    [Fact]
    public void TheSwitchKeyFlipsToTheGamesOwnScreen()
    {
        var game = Play.AtMenu();
        // The first LeftAlt shows the game's help text in place of the menus, and the second
        // brings the menus back.
        game.Do("key LeftAlt");
        Play.Hides(game, "STATUS");
        Play.Shows(game, "To see the list of moons the autopilot can route to.");
        game.Do("key LeftAlt");
        Play.Shows(game, "STATUS");
    }

    [Fact]
    public void ThePointerHidesWhenIdleAndTheWheelLeavesTheGameTextWhileAPageIsUp()
    {
        var game = Play.AtMenu();
        game.Do("click OTHER");
        Assert.DoesNotContain("[pointer hidden]", game.Screen());
        // After six idle seconds the pointer is hidden.
        game.Do("wait 6");
        Assert.Contains("[pointer hidden]", game.Screen());
        float bar = game.Terminal.scrollBarVertical.value;
        // Two wheel notches leave the game's own scrollbar exactly where it was while a page is
        // up.
        game.Do("wheel -2");
        Assert.Equal(bar, game.Terminal.scrollBarVertical.value);
    }

    [Fact]
    public void ThePadStepsToAnEntryAndClicksIt()
    {
        var game = Play.AtMenu();
        game.Do("pad down");
        game.Do("pad south");
        // After down and south, MAIN MENU must be gone from the first two screen lines; east then
        // brings it back.
        Assert.DoesNotContain("MAIN MENU", game.Screen().Split('\n')[0] + game.Screen().Split('\n')[1]);
        game.Do("pad east");
        Play.Shows(game, "MAIN MENU");
    }

    [Fact]
    public void AQuestionAskedFromOurPageIsAnsweredInAWindowAndDenyGoesBack()
    {
        var game = Play.AtMenu();
        game.Do("click OTHER");
        game.Do("click EJECT");
        Play.Shows(game, "EJECT THE CREW?");
        game.Do("click CANCEL");
        Play.Hides(game, "EJECT THE CREW?");
        // A question typed from one of the menu pages shows CONFIRM, and DENY returns to that
        // page, OTHER COMMANDS.
        game.Do("buy shovel");
        Play.Shows(game, "CONFIRM");
        game.Do("deny");
        Play.Shows(game, "OTHER COMMANDS");
    }

    [Fact]
    public void AGameTextPageGetsItsOwnPage()
    {
        var game = Play.AtMenu();
        game.Do("simulate vow");
        Play.Shows(game, "Smooth landing");
        game.Do("info bracken");
        // An info page opened from a game text page gets a back button naming the page it came
        // from, SIMULATE.
        Play.Shows(game, "BRACKEN");
        Play.Shows(game, "[ BACK TO SIMULATE ]");
    }

    // SCAN with forty bolts more in the ship: a list longer than the screen.
    private static Host.Game ScanningBolts()
    {
        var game = Play.AtMenu();
        // One Item serves all forty bolts, with values 1 to 40; both ship flags are set on each
        // bolt.
        var bolt = UnityEngine.ScriptableObject.CreateInstance<Item>();
        bolt.itemName = "Bolt";
        bolt.isScrap = true;
        bolt.minValue = 1;
        for (int value = 1; value <= 40; value++)
        {
            var scrap = new UnityEngine.GameObject("Bolt").AddComponent<GrabbableObject>();
            scrap.itemProperties = bolt;
            scrap.scrapValue = value;
            scrap.isInShipRoom = scrap.isInElevator = true;
        }
        game.Do("scan");
        return game;
    }

    [Fact]
    public void ALongListScrollsByWheelAndScrollbarAndItsTextSizeChanges()
    {
        var game = ScanningBolts();
        // 45 rows in all, 18 at a time. Two wheel notches move four rows (1-18 to 5-22), the drag
        // reaches 19-36, "+" leaves room for 17 and "-" restores 18.
        Play.Shows(game, "1-18 / 45");
        game.Do("wheel -2");
        Play.Shows(game, "5-22 / 45");
        game.Do("drag -150");
        Play.Shows(game, "19-36 / 45");
        game.Do("click +");
        Play.Shows(game, "1-17 / 45");
        game.Do("click -");
        Play.Shows(game, "1-18 / 45");
    }

    [Fact]
    public void RightClickOnAStoreRowOpensItsInfo()
    {
        var game = Play.AtMenu();
        game.Do("click STORE");
        game.Do("right Pro-flashlight");
        // A right click on a store row opens that item's info page instead of buying it.
        Play.Shows(game, "PRO-FLASHLIGHT");
    }

    [Fact]
    public void APlayStationPadNamesItsButtonsAndItsShouldersSwitchTheSections()
    {
        var game = Play.AtMenu();
        game.Do("click STORE");
        // Once a DualShock is connected, the hints use its button names, and RB moves to the next
        // store section, MELEE.
        UnityEngine.InputSystem.Gamepad.Connect(new UnityEngine.InputSystem.DualShock.DualShockGamepad());
        game.Do("pad rb");
        Play.Shows(game, "MELEE  -");
        Play.Shows(game, "Cross: select  Square: info");
    }

    [Fact]
    public void ThePadsTriggerPagesTheListAndSelectGoesHome()
    {
        var game = ScanningBolts();
        // RT pages the list past its first window, and SELECT goes straight to the main menu.
        game.Do("pad rt");
        Play.Hides(game, "1-18 / 45");
        game.Do("pad select");
        Play.Shows(game, "MAIN MENU");
    }

    [Fact]
    public void ATypedKeyHidesThePointerAndTheFooterShowsTheTypedLine()
    {
        var game = Play.AtMenu();
        game.Do("click STORE");
        game.Do("click [+]");
        // A typed key hides the pointer. Appending "moo" to the screen text stands in for typing,
        // and after a frame the footer shows it as "> moo".
        game.Do("key M");
        Assert.Contains("[pointer hidden]", game.Screen());
        game.Terminal.screenText.text += "moo";
        game.Do("wait 0.1");
        Play.Shows(game, "> moo");
        game.Do("click [+]");   // where the pointer rests: the mouse's move shows it, and the click lands
        Play.Shows(game, "2 / 12");
        // Cart is static, so the items added here are cleared before the test ends.
        Cart.Clear();
    }

    [Fact]
    public void ThePointerFollowsTheMouseAtTheCursorSpeed()
    {
        UnityEngine.Transform pointer = Play.AtMenu().Pointer();
        // Moved feeds one frame of a 10-unit rightward mouse delta and returns how far the pointer
        // moved in x.
        float Moved()
        {
            float from = pointer.position.x;
            UnityEngine.InputSystem.Mouse.current.delta.SetValue(new UnityEngine.Vector2(10, 0));
            UnityEngine.Frames.Run(1);
            return pointer.position.x - from;
        }
        float once = Moved();
        Assert.True(once > 0);
        Settings.CursorSpeed.Value = 2;
        // With CursorSpeed at 2, the same delta moves the pointer twice as far, to three decimal
        // places.
        Assert.Equal(once * 2, Moved(), 3);
    }
}
