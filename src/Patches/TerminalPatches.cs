using HarmonyLib;

namespace ClickableTerminal.Patches;

/// <summary>The terminal's own methods, each handing what it does on to the part of this mod that follows it.</summary>
[HarmonyPatch(typeof(Terminal))]
internal static class TerminalPatches
{
    // The terminal gets its pointer, and Terminal Scroll Patch the terminal, when it starts.
    [HarmonyPostfix, HarmonyPatch("Start")]
    private static void Started(Terminal __instance)
    {
        if (__instance.GetComponent<TerminalMouse>() == null) __instance.gameObject.AddComponent<TerminalMouse>();
        ScrollPatchFix.Apply(Plugin._harmony, __instance);
    }

    [HarmonyPostfix, HarmonyPatch(nameof(Terminal.LoadNewNode))]
    private static void Loaded(Terminal __instance, TerminalNode node) => Navigator.OnNodeLoaded(__instance, node);

    // What the player submits is remembered; while a window or the page shown takes typed words, Enter gives
    // them to it instead of the game's parser. The mod's own submits go through as they are.
    [HarmonyPrefix, HarmonyPatch(nameof(Terminal.OnSubmit))]
    private static bool Submitting(Terminal __instance)
    {
        string typed = Commands.Typed(__instance);
        Navigator.Submitted = typed;
        if (Commands.Submitting || !__instance.terminalInUse) return true;
        System.Action<string> send = Window.Open?.Send
            ?? (TerminalMouse.PagesOn && !InteractiveTerminal.Running() ? Navigator.Current?.Page?.Send : null);
        if (send == null) return true;
        send(typed);
        return false;
    }

    [HarmonyPrefix, HarmonyPatch(nameof(Terminal.QuitTerminal))]
    private static void Quitting() => Navigator.Remember();

    [HarmonyPostfix, HarmonyPatch(nameof(Terminal.BeginUsingTerminal))]
    private static void Begun(Terminal __instance) => Navigator.Reopen(__instance);

    // With ManageDecorations on, and StoreRotationConfig not deciding, the rotation puts DecorationsOnOffer of the
    // decorations and suits on sale: -1 every one, 0 leaves the game's own choice. The N are picked at random from the
    // round's shared seed, so that every player's game puts the same ones on sale.
    [HarmonyPostfix, HarmonyPatch(nameof(Terminal.RotateShipDecorSelection))]
    private static void Rotated(Terminal __instance)
    {
        int wanted = Settings.DecorationsOnOffer.Value;
        if (!Settings.ManageDecorations.Value || StoreRotationCompat.Installed || wanted == 0 || StartOfRound.Instance == null) return;
        var offered = StartOfRound.Instance.unlockablesList.unlockables.FindAll(unlockable =>
            unlockable.shopSelectionNode != null && !unlockable.alwaysInStock && !unlockable.hasBeenUnlockedByPlayer);
        var random = new System.Random(StartOfRound.Instance.randomMapSeed);
        __instance.ShipDecorSelection.Clear();
        while (offered.Count > 0 && (wanted < 0 || __instance.ShipDecorSelection.Count < wanted))
        {
            int pick = wanted < 0 ? 0 : random.Next(offered.Count);
            __instance.ShipDecorSelection.Add(offered[pick].shopSelectionNode);
            offered.RemoveAt(pick);
        }
    }
}
