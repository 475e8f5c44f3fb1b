// Stand-in for Terminal Scroll Patch (TerminalRelativeScroll): the wheel scrolls the terminal's text by lines of its own
// instead of the game's third of a page. It finds the terminal through GetTerminal, which the plugin hands its own.
using BepInEx;
using GameNetcodeStuff;
using HarmonyLib;
using UnityEngine;
using UnityEngine.InputSystem;

namespace TerminalRelativeScroll
{
    [BepInPlugin("TerminalRelativeScroll", "Terminal Scroll Patch", "1.0.0")]
    public class TerminalScrollPlugin : BaseUnityPlugin
    {
        private void Awake() => new Harmony("standins.terminalscroll").CreateClassProcessor(typeof(TerminalScrollPatch)).Patch();
    }

    [HarmonyPatch(typeof(PlayerControllerB), "ScrollMouse_performed")]
    public static class TerminalScrollPatch
    {
        /// <summary>How far a notch scrolls, in the scrollbar's 0 to 1.</summary>
        public const float Notch = 0.05f;

        /// <summary>How many times it had to search the scene for the terminal.</summary>
        public static int Searches { get; private set; }

        public static Terminal GetTerminal()
        {
            Searches++;
            return Object.FindObjectOfType<Terminal>();
        }

        private static bool Prefix(PlayerControllerB __instance, InputAction.CallbackContext context)
        {
            Terminal terminal = GetTerminal();
            if (!__instance.inTerminalMenu || terminal == null) return true;
            terminal.scrollBarVertical.value = Mathf.Clamp01(terminal.scrollBarVertical.value + Mathf.Sign(context.ReadValue<float>()) * Notch);
            return false;
        }
    }
}
