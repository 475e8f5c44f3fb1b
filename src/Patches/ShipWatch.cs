using System.Collections.Generic;

namespace ClickableTerminal.Patches;

/// <summary>What the ship's parts tell as they change, for the STATUS panel and the ship controls.</summary>
internal static class ShipWatch
{
    /// <summary>The ship's teleporters, gathered as each wakes.</summary>
    internal static readonly List<ShipTeleporter> Teleporters = new();

    /// <summary>Set when scrap is put into or taken out of the ship, so its value on board is counted again.</summary>
    internal static bool ScrapMoved = true;
}
