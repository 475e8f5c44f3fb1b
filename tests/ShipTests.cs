/*
 * Each test starts a fresh game through Play, drives it with the same text commands a player's
 * clicks and keys become (game.Do with "click", "wait", "key" or typed words), then checks the
 * screen through Play.Shows and Play.Hides or reads the game's objects directly. Settings are
 * changed partway through some tests, and the screen is reopened afterwards so the change is read.
 * The ship's lever, the monitor and its targets, the teleporter, lights, doors, the transmitter,
 * eject and monster scan are all reached from the main menu or its OTHER page, and moons flown to
 * are followed into the save file and out again on leaving the lobby.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace ClickableTerminal.Tests;

// J16, J17 and J19, and the patches that feed them: the OTHER commands, the ship's controls, the game's own text.
public class ShipTests
{
    [Fact]
    public void TheLeverWindowLandsTheShip()
    {
        var game = Play.AtMenu();
        // The first LAND click only opens the confirmation window; the second clicks LAND inside
        // it, and only then has the ship landed.
        game.Do("click LAND");
        Play.Shows(game, "Land on Experimentation?");
        game.Do("click LAND");
        Assert.True(StartOfRound.Instance.shipHasLanded);
        // One waited second lets the screen redraw before its status and clock are read.
        game.Do("wait 1");
        Play.Shows(game, "Landed");
        Play.Shows(game, "6:00 AM");
    }

    [Fact]
    public void TheMonitorOffersATeleporterUntilOneIsBought()
    {
        var game = Play.AtMenu();
        game.Do("click OTHER");
        game.Do("click MONITOR");
        Play.Shows(game, "RADAR");
        // Credits are raised after the monitor is open, and a bought teleporter costs 375, so 1000
        // leaves 625.
        game.Terminal.groupCredits = 1000;
        game.Do("click TELEPORT");
        Play.Shows(game, "NO TELEPORTER");
        game.Do("click BUY $375");
        Assert.Equal(625, game.Terminal.groupCredits);
        Assert.Single(Patches.ShipWatch.Teleporters, teleporter => teleporter != null);
    }

    [Fact]
    public void TheWheelScrollsTheGamesTextByLines()
    {
        var game = Play.Start();
        game.Do("store");
        // LeftAlt is pressed here and again in the finally block, so the second press happens
        // whether or not the assertion passes.
        game.Do("key LeftAlt");
        game.Terminal.scrollBarVertical.value = 1;
        float step = TerminalMouse.LineStep();
        try
        {
            game.Do("wheel -1");
            // One notch down moves the bar from 1 by one line step for each configured line: a
            // step of 0.02 and 3 lines would give 0.94, compared to three decimals.
            Assert.Equal(1 - step * Settings.ScrollLines.Value, game.Terminal.scrollBarVertical.value, 3);
        }
        finally { game.Do("key LeftAlt"); }
    }

    [Fact]
    public void MoonsFlownToAreSavedWithTheGame()
    {
        var game = Play.Start();
        // The setting is set and the credits raised before routing, so neither is what stops the
        // route to embrion.
        Settings.ShowHiddenMoons.Value = ShowHidden.AfterOrbit;
        game.Terminal.groupCredits = 1000;
        game.Do("route embrion");
        game.Do("confirm");
        GameNetworkManager.Instance.SaveGame();
        // The save written under the game's own root is read as text and must carry the moon as a
        // key=value line.
        Assert.Contains("ClickableTerminal_FlownTo=embrion", File.ReadAllText(Path.Combine(game.Root, "saves", "LCSaveFile1.es3.txt")));
    }

    [Fact]
    public void TheMouseMovesThePointerNotTheCamera()
    {
        var game = Play.AtMenu();
        game.Do("click MOONS");
        // Clicking through menus must leave the player's look input at zero.
        Assert.Equal(UnityEngine.Vector2.zero, GameNetworkManager.Instance.localPlayerController.LookedBy);
    }

    [Fact]
    public void ScrapTakenOutOfTheShipIsCountedAtOnce()
    {
        var game = Play.AtMenu();
        GrabbableObject register = UnityEngine.Object.FindObjectsOfType<GrabbableObject>().First(item => item.name == "Cash register");
        // Taking the first cash register out of the ship should change the shown total at once, to
        // 255 less the register's value, after one second.
        GameNetworkManager.Instance.localPlayerController.SetItemInElevator(false, false, register);
        game.Do("wait 1");
        Play.Shows(game, "$" + (255 - register.scrapValue));
    }

    [Fact]
    public void EnterSendsTheTypedMessageOfTheTransmitWindow()
    {
        var game = Play.AtMenu();
        game.Terminal.groupCredits = 1000;
        game.Do("buy signal");
        game.Do("confirm");
        game.Do("click MENU");
        game.Do("click OTHER");
        game.Do("click TRANSMIT");
        // Only "hello crew" of the typed text reaches the translator, so the test pins down where
        // the message is cut.
        game.Do("hello crew, come back");
        Assert.Equal("hello crew", UnityEngine.Object.FindObjectOfType<SignalTranslator>().LastMessage);
        Play.Shows(game, "Transmitted message.");
    }

    [Fact]
    public void TheScreenIsDrawnSharpZoomedOntoAndKeptOnAsSet()
    {
        var game = Play.Start();
        Settings.ZoomToScreen.Value = true;
        Settings.ScreenAlwaysOn.Value = true;
        game.Do("wait 2");
        UnityEngine.Camera camera = GameNetworkManager.Instance.localPlayerController.gameplayCamera;
        // The camera's texture is as tall as the screen, and the zoom narrows the view to between
        // 15 and 40 degrees.
        Assert.Equal(UnityEngine.Screen.height, camera.targetTexture.height);
        Assert.InRange(camera.fieldOfView, 15, 40);
        // After quitting the terminal, the screen object and its light must both stay on because
        // ScreenAlwaysOn is set.
        game.Do("quit");
        Assert.True(game.Terminal.terminalUIScreen.gameObject.activeSelf);
        Assert.True(game.Terminal.terminalLight.enabled);
    }

    [Fact]
    public void TheMonitorSwitchesWhoItWatchesPingsABoosterAndSendsACodeTyped()
    {
        var game = Play.AtMenu();
        game.Do("click OTHER");
        game.Do("click MONITOR");
        // The > button moves the monitor to the next target, here the radar booster Bravo.
        game.Do("click >");
        Play.Shows(game, "Bravo");
        game.Do("click PING");
        Assert.Equal(1, UnityEngine.Object.FindObjectOfType<RadarBoosterItem>().Pings);
        // A code typed while the monitor is open is sent, and the door it names opens.
        game.Do("c3");
        Assert.True(UnityEngine.Object.FindObjectOfType<TerminalAccessibleObject>().isDoorOpen);
        game.Do("click MAP: OFF");
        Play.Shows(game, "MAP: ON");
    }

    [Fact]
    public void TheShipControlsTeleportAndSwitchTheLightsAndDoors()
    {
        var game = Play.AtMenu();
        game.Terminal.groupCredits = 1000;
        game.Do("buy teleporter");
        game.Do("confirm");
        game.Do("click MENU");
        // With a teleporter bought, TELEPORT on the main menu teleports once; a second later the
        // button reads CHARGING.
        game.Do("click TELEPORT");
        Assert.Equal(1, UnityEngine.Object.FindObjectOfType<ShipTeleporter>().Teleports);
        game.Do("wait 1");
        Play.Shows(game, "CHARGING");
        bool lights = StartOfRound.Instance.shipRoomLights.areLightsOn;
        game.Do("click LIGHTS");
        Assert.NotEqual(lights, StartOfRound.Instance.shipRoomLights.areLightsOn);
        // The two LAND clicks land the ship before DOORS is tried, and the doors must flip from
        // whatever state they held.
        game.Do("click LAND");
        game.Do("click LAND");
        bool closed = StartOfRound.Instance.hangarDoorsClosed;
        game.Do("click DOORS");
        Assert.NotEqual(closed, StartOfRound.Instance.hangarDoorsClosed);
    }

    [Fact]
    public void MonsterScanTellsAsMuchAsItsSettingSays()
    {
        // At the default setting the scan names monsters but not where they are.
        var game = Play.AtMenu();
        game.Do("click LAND");
        game.Do("click LAND");
        game.Do("click OTHER");
        game.Do("click MONSTER SCAN");
        Play.Shows(game, "Hoarding bug");
        Play.Hides(game, "INSIDE");
        Settings.Monsters.Value = MonsterDetail.Places;
        // BACK and reopening reruns the scan, so each new setting is read.
        game.Do("click BACK");
        game.Do("click MONSTER SCAN");
        Play.Shows(game, "OUTSIDE");
        Settings.Monsters.Value = MonsterDetail.Count;
        game.Do("click BACK");
        game.Do("click MONSTER SCAN");
        Play.Shows(game, "2 creatures alive on this moon.");
        Play.Hides(game, "Hoarding bug");
        // At Off, the MONSTER SCAN button is gone from the page BACK returns to.
        Settings.Monsters.Value = MonsterDetail.Off;
        game.Do("click BACK");
        Play.Hides(game, "MONSTER SCAN");
    }

    [Fact]
    public void WatchWhoListsTheCrewAndTheBoostersToPickFrom()
    {
        var game = Play.AtMenu();
        game.Do("click OTHER");
        game.Do("click MONITOR");
        game.Do("click Player");
        Play.Shows(game, "WATCH WHO?");
        Play.Shows(game, "RADAR BOOSTERS");
        game.Do("click Bravo");
        // Picking Bravo from the list makes it the map's target at index 1.
        Assert.Equal(1, StartOfRound.Instance.mapScreen.targetTransformIndex);
    }

    [Fact]
    public void EjectAnswersInItsWindowOnceConfirmed()
    {
        var game = Play.AtMenu();
        game.Do("click OTHER");
        game.Do("click EJECT");
        // The second EJECT click confirms the window opened by the first.
        game.Do("click EJECT");
        Assert.True(StartOfRound.Instance.EjectedCrew);
        Play.Shows(game, "Ejecting the crew.");
    }

    [Fact]
    public void MoonsFlownToAndNotSavedAreForgottenOnLeavingTheLobby()
    {
        var game = Play.Start();
        Settings.ShowHiddenMoons.Value = ShowHidden.AfterOrbit;
        game.Terminal.groupCredits = 1000;
        game.Do("route embrion");
        game.Do("confirm");
        SelectableLevel embrion = StartOfRound.Instance.currentLevel;
        Assert.True(MoonMemory.HasFlownTo(embrion));
        // Leaving the lobby without saving drops the moon from memory.
        GameNetworkManager.Instance.Disconnect();
        Assert.False(MoonMemory.HasFlownTo(embrion));
    }
}
