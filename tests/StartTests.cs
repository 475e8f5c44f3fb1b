/*
 * Two start-up checks: one starts the plugin twice in the same folder to see its settings file
 * written and then read back after an edit, the other clicks through the welcome card to the main
 * menu.
 */
using System.IO;
using Xunit;

namespace ClickableTerminal.Tests;

// J1 and J2: the plugin started by the loader, its settings file, the welcome card.
public class StartTests
{
    [Fact]
    public void StartWritesTheSettingsAndAnEditedValueIsReadOnTheNextStart()
    {
        // The root is built here rather than by Play so both starts share one settings file.
        string root = Path.Combine(Path.GetTempPath(), "ClickableTerminalTests", System.Guid.NewGuid().ToString("N"));
        var game = Play.Start(root);
        string file = Path.Combine(root, "BepInEx", "config", "dev.seldatec.ClickableTerminal.cfg");
        string written = File.ReadAllText(file);
        Assert.Contains("SkipWelcome = false", written);
        Assert.Contains("Category 15 keywords", written);
        Assert.Contains(BepInEx.Logging.Logger.Written, line => line.Contains("Plugin ClickableTerminal is loaded!"));
        Play.Shows(game, "[ CONTINUE ]");

        // Turning SkipWelcome on in the file and restarting in the same root skips the card and
        // opens the main menu directly.
        File.WriteAllText(file, written.Replace("SkipWelcome = false", "SkipWelcome = true"));
        game = Play.Start(root);
        Assert.True(Settings.SkipWelcome.Value);
        Play.Shows(game, "MAIN MENU");
    }

    [Fact]
    public void ContinueOnTheWelcomeCardOpensTheMainMenu()
    {
        var game = Play.Start();
        Play.Shows(game, "FORTUNE-9 OS");
        game.Do("click CONTINUE");
        Play.Shows(game, "MAIN MENU");
    }
}
