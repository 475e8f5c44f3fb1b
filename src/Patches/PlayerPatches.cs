using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ClickableTerminal.Patches;

/// <summary>The player's mouse while the pointer is on the terminal, and what the player puts into the ship.</summary>
[HarmonyPatch(typeof(PlayerControllerB))]
internal static class PlayerPatches
{
    // The mouse moves the pointer, not the camera.
    [HarmonyPrefix, HarmonyPatch("PlayerLookInput")]
    private static bool Looking() => !TerminalMouse.InUse;

    // The game scrolls the terminal's text a third of a page a notch. Not while a page of ours uses the wheel; with
    // LineScroll, and no Terminal Scroll Patch to do it, a few lines a notch instead.
    [HarmonyPrefix, HarmonyPatch("ScrollMouse_performed")]
    private static bool Scrolling(PlayerControllerB __instance, InputAction.CallbackContext context)
    {
        if (!__instance.inTerminalMenu) return true;
        if (TerminalMouse.WheelTaken) return false;
        if (!Settings.LineScroll.Value || Reflect.Find("TerminalRelativeScroll.TerminalScrollPatch") != null) return true;
        float step = TerminalMouse.LineStep();
        if (step <= 0 || __instance.terminalScrollVertical == null) return true;
        __instance.terminalScrollVertical.value = Mathf.Clamp01(__instance.terminalScrollVertical.value
            + Mathf.Sign(context.ReadValue<float>()) * Settings.ScrollLines.Value * step);
        return false;
    }

    [HarmonyPostfix, HarmonyPatch(nameof(PlayerControllerB.SetItemInElevator))]
    private static void ScrapPutDown() => ShipWatch.ScrapMoved = true;
}

/// <summary>The ship's teleporters, as each wakes.</summary>
[HarmonyPatch(typeof(ShipTeleporter), "Awake")]
internal static class TeleporterPatch
{
    private static void Postfix(ShipTeleporter __instance)
    {
        if (!ShipWatch.Teleporters.Contains(__instance)) ShipWatch.Teleporters.Add(__instance);
    }
}

/// <summary>The moons flown to: remembered when the ship is routed, saved with the game, forgotten on leaving the lobby.</summary>
[HarmonyPatch]
internal static class MoonMemoryPatches
{
    [HarmonyPostfix, HarmonyPatch(typeof(StartOfRound), nameof(StartOfRound.ChangeLevel))]
    private static void Routed(StartOfRound __instance) => MoonMemory.RememberFlight(__instance.currentLevel);

    [HarmonyPostfix, HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.SaveGame))]
    private static void Saved() => MoonMemory.Save();

    [HarmonyPostfix, HarmonyPatch(typeof(GameNetworkManager), nameof(GameNetworkManager.Disconnect))]
    private static void Left() => MoonMemory.Forget();
}
