using System;
using System.IO;
using System.Linq;
using Host;

// The example host: the game folder (BepInEx/config and BepInEx/plugins under it) is the first argument, or a new
// folder in the temp directory. Each line typed is what the player does; after each, the terminal's screen is printed.
string root = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "ClickableTerminalGame");
BepInEx.Logging.Logger.ToConsole = args.Contains("--log");
Game game = Game.Start(root);
Console.WriteLine(game.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    if (line.Trim().Length == 0) continue;
    try { game.Do(line); }
    catch (Exception error) { Console.WriteLine("! " + error.Message); }
    Console.WriteLine("--- " + line);
    Console.WriteLine(game.Screen());
}
