/*
 * Builds a game folder with LethalLevelLoader bundle files and checks how their moons and
 * creatures reach the MOONS and BESTIARY pages. Moons are grouped under their author, and hidden
 * or locked moons are left out. DawnLib tags act as filters, and TooManyMoons' rotation gets a
 * section of its own. WithBundles gives each call a fresh folder and opens the menu.
 */
using System.IO;
using Xunit;

namespace ClickableTerminal.Tests;

// J25: the moons of LethalLevelLoader's bundles by their authors, hidden and locked; DawnLib's tags; TooManyMoons' rotation.
public class MoonModTests
{
    private static Host.Game WithBundles(params string[] mods)
    {
        // A new GUID folder per call keeps games from reading each other's bundles.
        string root = Path.Combine(Path.GetTempPath(), "ClickableTerminalTests", System.Guid.NewGuid().ToString("N"));
        string folder = Directory.CreateDirectory(Path.Combine(root, "BepInEx", "plugins", "Starlancer-Moons")).FullName;
        // Each bundle is key: value lines; Asteroid carries the author, tags and a creature the
        // tests look for, Secret is hidden and Vault is locked.
        File.WriteAllText(Path.Combine(folder, "asteroid.lethalbundle"), "name: Asteroid\nrisk: B\nprice: 30\ntags: rocky, cold\nauthor: Starlancer\ncreature: Rock crab\n");
        File.WriteAllText(Path.Combine(folder, "secret.lethalbundle"), "name: Secret\nrisk: A\nhidden: true\n");
        File.WriteAllText(Path.Combine(folder, "vault.lethalbundle"), "name: Vault\nrisk: S\nlocked: true\n");
        var game = With.In(root, mods);
        game.Do("help");
        return game;
    }

    [Fact]
    public void ABundlesMoonIsListedUnderItsAuthorAndItsHiddenAndLockedOnesAreNot()
    {
        var game = WithBundles("LethalLevelLoader");
        Settings.GroupMoonsByAuthor.Value = true;
        game.Do("click MOONS");
        Play.Shows(game, "STARLANCER");
        Play.Shows(game, "Asteroid");
        Play.Hides(game, "Secret");
        Play.Hides(game, "Vault");
        // The setting shows once the page is built again through MENU and MOONS.
        Settings.ShowLockedMoons.Value = true;
        game.Do("click MENU");
        game.Do("click MOONS");
        Play.Shows(game, "Vault");
    }

    [Fact]
    public void TagsOfTheMoonsFilterTheCatalogue()
    {
        var game = WithBundles("LethalLevelLoader", "DawnLib");
        game.Do("click MOONS");
        game.Do("click SETTINGS");
        // The risk D tag counts 2 moons, and the rocky tag counts only Asteroid.
        Play.Shows(game, "risk d (2)");
        game.Do("click rocky (1)");
        game.Do("click X");
        Play.Shows(game, "Asteroid");
        // With rocky on, Vow, which has no such tag, drops out.
        Play.Hides(game, "Vow");
        // SETTINGS (1) counts the one active tag, and clicking rocky again turns it off.
        game.Do("click SETTINGS (1)");
        game.Do("click rocky (1)");
    }

    [Fact]
    public void TheRotationsMoonsHaveTheirOwnSection()
    {
        var game = With.AtMenu("TooManyMoons");
        game.Do("click MOONS");
        Play.Shows(game, "ROTATION");
    }

    [Fact]
    public void CreaturesAreGroupedByWhoMadeThem()
    {
        var game = WithBundles("LethalLevelLoader");
        Settings.GroupCreaturesByAuthor.Value = true;
        Settings.ShowAllCreatures.Value = true;
        game.Do("click BESTIARY");
        Play.Shows(game, "VANILLA");
        // STARLANCER comes from Asteroid's author line and holds its Rock crab.
        Play.Shows(game, "STARLANCER");
        Play.Shows(game, "Rock crab");
    }
}
