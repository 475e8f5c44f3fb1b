using System.Linq;
using Host;

namespace ClickableTerminal.Tests;

/// <summary>A fresh game with the named mods' stand-ins installed.</summary>
internal static class With
{
    // InputUtils is in every game here: the plugin reads once a process whether it is installed, when pad icons are first drawn.
    internal static Game Start(params string[] mods) => In(null, mods);

    /// <summary>A fresh game in the given folder.</summary>
    internal static Game In(string root, params string[] mods) => Play.Start(root, mods.Append("LethalCompanyInputUtils").Select(Game.Mod).ToArray());

    /// <summary>
    /// Typing "help" leaves the game on the clickable menu, which every AtMenu test starts from.
    /// </summary>
    internal static Game AtMenu(params string[] mods)
    {
        var game = Start(mods);
        game.Do("help");
        return game;
    }
}
