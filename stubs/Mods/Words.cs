// Shared by the other mods' stand-ins: how each puts its words into the terminal, as those mods do with a Harmony patch.
// A word gets a keyword and a node; when the node loads, its text is written from what was typed and the world.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using HarmonyLib;
using UnityEngine;

namespace StandIns
{
    [HarmonyPatch]
    public static class Words
    {
        private static readonly Dictionary<TerminalNode, Func<string, string>> Answers = new Dictionary<TerminalNode, Func<string, string>>();
        private static readonly List<KeyValuePair<BaseUnityPlugin, Action<Terminal>>> Adders = new List<KeyValuePair<BaseUnityPlugin, Action<Terminal>>>();

        /// <summary>Runs add on each terminal that starts while the plugin is loaded.</summary>
        public static void OnTerminal(BaseUnityPlugin plugin, Action<Terminal> add)
        {
            Adders.RemoveAll(pair => pair.Key == null);
            if (!Harmony.HasAnyPatches("standins.words")) new Harmony("standins.words").CreateClassProcessor(typeof(Words)).Patch();
            Adders.Add(new KeyValuePair<BaseUnityPlugin, Action<Terminal>>(plugin, add));
        }

        /// <summary>A word of the terminal whose answer is written by answer from the whole line typed.</summary>
        public static TerminalNode Add(Terminal terminal, string word, Func<string, string> answer)
        {
            TerminalNode node = Answered(word + "Answer", answer);
            var keyword = ScriptableObject.CreateInstance<TerminalKeyword>();
            keyword.word = word;
            keyword.specialKeywordResult = node;
            terminal.terminalNodes.allKeywords = terminal.terminalNodes.allKeywords.Append(keyword).ToArray();
            return node;
        }

        /// <summary>A node whose text answer writes from the whole line typed, when it loads.</summary>
        public static TerminalNode Answered(string name, Func<string, string> answer)
        {
            var node = ScriptableObject.CreateInstance<TerminalNode>();
            node.name = name;
            Answers[node] = answer;
            return node;
        }

        private static readonly List<KeyValuePair<Func<string, bool>, TerminalNode>> Lines = new List<KeyValuePair<Func<string, bool>, TerminalNode>>();

        /// <summary>
        /// A whole line the mod takes before the game's parser reads it, as mods that patch the parser do: when takes says
        /// so, answer writes the reply from what was typed.
        /// </summary>
        public static void AddLine(Func<string, bool> takes, Func<string, string> answer)
        {
            TerminalNode node = Answered("LineAnswer", answer);
            Lines.RemoveAll(line => line.Value == null);
            Lines.Add(new KeyValuePair<Func<string, bool>, TerminalNode>(takes, node));
        }

        /// <summary>The words after the first of what was typed, or "" .</summary>
        public static string Rest(string typed, int words = 1)
        {
            string[] parts = typed.Trim().Split(new[] { ' ' }, words + 1, StringSplitOptions.RemoveEmptyEntries);
            return parts.Length > words ? parts[words].Trim() : "";
        }

        [HarmonyPostfix, HarmonyPatch(typeof(Terminal), "Start")]
        private static void Started(Terminal __instance)
        {
            foreach (var pair in Adders.ToList())
                if (pair.Key != null) pair.Value(__instance);
        }

        [HarmonyPrefix, HarmonyPatch(typeof(Terminal), "ParsePlayerSentence")]
        private static bool Parsing(Terminal __instance, ref TerminalNode __result)
        {
            string typed = Typed(__instance).ToLowerInvariant();
            foreach (var line in Lines)
                if (line.Value != null && line.Key(typed)) { __result = line.Value; return false; }
            return true;
        }

        /// <summary>What was typed on the terminal's input line, trimmed.</summary>
        public static string Typed(Terminal terminal)
        {
            string text = terminal.screenText.text;
            return text.Substring(Math.Max(0, text.Length - terminal.textAdded)).Trim();
        }

        [HarmonyPrefix, HarmonyPatch(typeof(Terminal), nameof(Terminal.LoadNewNode))]
        private static void Answering(Terminal __instance, TerminalNode node)
        {
            if (node == null || !Answers.TryGetValue(node, out Func<string, string> answer)) return;
            node.displayText = answer(Typed(__instance)) + "\n\n";
        }
    }
}
