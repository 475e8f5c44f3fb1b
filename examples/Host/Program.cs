using System;
using System.IO;
using System.Linq;
using Host;

// The example host: the game folder (BepInEx/config and BepInEx/plugins under it) is the first argument, or a new
// folder in the temp directory; `--mods A,B` installs the other mods' stand-ins named. Each line typed is what the
// player does; after each, the terminal's screen is printed.
string root = args.Length > 0 && !args[0].StartsWith("--") ? args[0] : Path.Combine(Path.GetTempPath(), "ClickableTerminalGame");
BepInEx.Logging.Logger.ToConsole = args.Contains("--log");
int mods = Array.IndexOf(args, "--mods");
Type[] installed;
try { installed = mods >= 0 && mods + 1 < args.Length ? args[mods + 1].Split(',').Select(Game.Mod).ToArray() : new Type[0]; }
catch (ArgumentException error)
{
    Console.WriteLine(error.Message);
    return 1;
}
Game game = Game.Start(root, installed);
Console.WriteLine(game.Screen());
for (string line; (line = Console.ReadLine()) != null;)
{
    if (line.Trim().Length == 0) continue;
    try { game.Do(line); }
    catch (Exception error) { Console.WriteLine("! " + error.Message); }
    Console.WriteLine("--- " + line);
    Console.WriteLine(game.Screen());
}
return 0;
