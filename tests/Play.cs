using System;
using System.IO;
using Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClickableTerminal.Tests;

/// <summary>A game started fresh in a folder of its own, as the example host starts it.</summary>
internal static class Play
{
    internal static Game Start(string root = null, params Type[] mods)
    {
        root ??= Path.Combine(Path.GetTempPath(), "ClickableTerminalTests", Guid.NewGuid().ToString("N"));
        BepInEx.Logging.Logger.ToConsole = false;
        Window.Drop();
        // The plugin's statics outlive a test's world: the last game's lobby is left and its scrap counted anew.
        GameNetworkManager.Instance?.Disconnect();
        Patches.ShipWatch.ScrapMoved = true;
        typeof(StorePage).GetField("open", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
        return Game.Start(root, mods);
    }

    /// <summary>A fresh game with the main menu up.</summary>
    internal static Game AtMenu()
    {
        var game = Start();
        game.Do("help");
        return game;
    }

    internal static void Shows(Game game, string words) =>
        Assert.True(game.Find(words) != null, "The screen should show \"" + words + "\":\n" + game.Screen());

    internal static void Hides(Game game, string words) =>
        Assert.True(game.Find(words) == null, "The screen should not show \"" + words + "\":\n" + game.Screen());
}
