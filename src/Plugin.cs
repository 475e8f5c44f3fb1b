/*
 * Starts the mod under BepInEx. Awake reads the settings, has any changed setting clear the item
 * grouping cache, and then applies the assembly's Harmony patches under the mod id. The rest of
 * the code gets two logging helpers from here: warnings shown once per session, and debug lines
 * gated by a setting.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace ClickableTerminal
{
    [BepInPlugin(modGUID, modName, modVersion)]
    public class Plugin : BaseUnityPlugin
    {
        public const string modGUID = "dev.seldatec.ClickableTerminal";
        public const string modName = "ClickableTerminal";
        public const string modVersion = "0.2.0";

        internal static readonly Harmony _harmony = new Harmony(modGUID);
        internal static ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource(modGUID);

        // Each warning once per session, however often its cause comes back
        private static readonly HashSet<string> Warned = new HashSet<string>();

        private void Awake()
        {
            Settings.Init(Config);
            // A changed setting can change how items are grouped, so the grouping is worked out again
            Config.SettingChanged += (object sender, SettingChangedEventArgs args) => ItemCategories.ClearCache();
            Log.LogInfo("Plugin ClickableTerminal is loaded!");
            _harmony.PatchAll();
        }

        internal static void WarnOnce(string message)
        {
            // HashSet.Add returns false for a repeat, so only the first exact text is logged; a
            // message that embeds an exception logs again whenever its text differs.
            if (Warned.Add(message))
                Log.LogWarning(message);
        }

        internal static void Debug(string message)
        {
            // Null until Settings.Init has run, so earlier calls log nothing.
            if (Settings.DebugLog != null && Settings.DebugLog.Value)
                Log.LogInfo("[Debug] " + message);
        }
    }
}
