/*
 * Makes Terminal Scroll Patch's GetTerminal return the terminal this mod already holds, through a
 * Harmony prefix installed at most once.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace ClickableTerminal;

// Terminal Scroll Patch looks the terminal up by itself; it is handed the one
// we already have instead.
internal static class ScrollPatchFix {
    private static bool tried;
    private static Terminal terminal;

    internal static void Apply(Harmony harmony, Terminal current) {
        // Updated on every call, even once patched, so HandOver hands over the latest terminal.
        terminal = current;
        if (tried) return;
        // Set before trying, so a failed patch is not tried again.
        tried = true;
        try {
            Type type = Reflect.Find("TerminalRelativeScroll.TerminalScrollPatch");
            MethodInfo method = type != null ? AccessTools.Method(type, "GetTerminal") : null;
            if (method != null) {
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(ScrollPatchFix), nameof(HandOver)));
                Plugin.Log.LogInfo("Terminal Scroll Patch found: its terminal lookup now uses the one we already have.");
            }
        } catch (Exception exception) {
            Plugin.Log.LogWarning("Could not speed up Terminal Scroll Patch: " + exception.Message);
        }
    }

    private static bool HandOver(ref Terminal __result) {
        // With no terminal yet the original lookup runs; otherwise returning false skips it and
        // the stored terminal becomes its result.
        if (terminal == null) return true;
        __result = terminal;
        return false;
    }
}
