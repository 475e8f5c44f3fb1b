using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClickableTerminal.Tests;

/// <summary>A game started fresh in a folder of its own, as the example host starts it.</summary>
internal static class Play
{
    private const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;

    /// <summary>
    /// Tests run one at a time, as the assembly attribute sets, because every game shares the
    /// plugin's statics and the game's singletons.
    /// </summary>
    internal static Game Start(string root = null, params Type[] mods)
    {
        // Each game gets a new folder unless a root is passed. A test that starts twice in one
        // root reads what the first start wrote.
        root ??= Path.Combine(Path.GetTempPath(), "ClickableTerminalTests", Guid.NewGuid().ToString("N"));
        BepInEx.Logging.Logger.ToConsole = false;
        Window.Drop();
        // The plugin's statics outlive a test's world: the last game's lobby is left and its scrap counted anew.
        GameNetworkManager.Instance?.Disconnect();
        Patches.ShipWatch.ScrapMoved = true;
        typeof(StorePage).GetField("open", Static).SetValue(null, null);
        // What the plugin looked up once per game of other mods is looked up again, as the mods installed may differ.
        ((System.Collections.IDictionary)typeof(Reflect).GetField("Known", Static).GetValue(null)).Clear();
        typeof(InteractiveTerminal).GetField("looked", Static).SetValue(null, false);
        typeof(Contracts).GetField("looked", Static).SetValue(null, false);
        typeof(MoonData).GetField("last", Static).SetValue(null, null);
        typeof(ScrollPatchFix).GetField("tried", Static).SetValue(null, false);
        return Game.Start(root, mods);
    }

    /// <summary>A fresh game with the main menu up.</summary>
    internal static Game AtMenu(params Type[] mods)
    {
        var game = Start(null, mods);
        // "help" brings up the main menu. Tests that check the welcome card call Start instead.
        game.Do("help");
        return game;
    }

    internal static void Shows(Game game, string words) =>
        Assert.True(game.Find(words) != null, "The screen should show \"" + words + "\":\n" + game.Screen());

    internal static void Hides(Game game, string words) =>
        Assert.True(game.Find(words) == null, "The screen should not show \"" + words + "\":\n" + game.Screen());
}
