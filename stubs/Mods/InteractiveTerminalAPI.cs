// Stand-in for Interactive Terminal API (WhiteSpike): applications registered under a word take over the terminal when it
// is submitted. An application shows screens of entries with a cursor, pages of several screens, counters that go up
// and down, and draws itself into the terminal's text, as the API does; its exit key (Escape) goes back or ends it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BepInEx;
using HarmonyLib;
using InteractiveTerminalAPI.Input;
using UnityEngine;
using UnityEngine.InputSystem;

namespace InteractiveTerminalAPI
{
    [BepInPlugin("WhiteSpike.InteractiveTerminalAPI", "Interactive Terminal API", "1.2.0")]
    public class InteractiveTerminalAPIPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            UI.InteractiveTerminalManager.registeredApplications.Clear();
            if (!Harmony.HasAnyPatches("standins.interactiveterminal"))
                new Harmony("standins.interactiveterminal").CreateClassProcessor(typeof(UI.InteractiveTerminalManager)).Patch();
        }

        private void OnDestroy() => UI.InteractiveTerminalManager.registeredApplications.Clear();
    }
}

namespace InteractiveTerminalAPI.Input
{
    public static class Keybinds
    {
        public static InputAction cursorExitAction;
    }
}

namespace InteractiveTerminalAPI.UI
{
    public class CursorElement
    {
        public string Name { get; set; }
        public Action Action { get; set; }
        public Func<CursorElement, bool> Active { get; set; } = _ => true;
        public bool SelectInactive { get; set; } = true;
        public virtual string GetText(int availableLength) => Name.Length > availableLength ? Name.Substring(0, availableLength) : Name;
    }

    public class CursorCounterElement : CursorElement
    {
        public int Counter { get; set; }
        public int Least { get; set; }
        public int Most { get; set; } = 10;
        public bool ShowCounter { get; set; } = true;
        public void IncrementCounter() => Counter = Math.Min(Most, Counter + 1);
        public void DecrementCounter() => Counter = Math.Max(Least, Counter - 1);
        public override string GetText(int availableLength) => base.GetText(availableLength) + (ShowCounter ? ": " + Counter : "");
    }

    public class CursorMenu
    {
        public CursorElement[] elements;
        public int cursorIndex;
    }

    /// <summary>One screen: a title, lines of text and a menu.</summary>
    public class BoxedScreen
    {
        public string Title;
        public string Text = "";
        public CursorMenu Menu;
    }

    public class PageCursorElement
    {
        public BoxedScreen[] elements;
        public int pageIndex;
    }

    public abstract class InteractiveTerminalApplication
    {
        public CursorMenu currentCursorMenu;
        public PageCursorElement currentPage;
        public BoxedScreen currentScreen;
        public Terminal terminal;

        public abstract void Initialization();

        /// <summary>Shows screens as one page of several, starting with the first.</summary>
        protected void Show(params BoxedScreen[] screens)
        {
            currentPage = new PageCursorElement { elements = screens };
            currentScreen = screens[0];
            currentCursorMenu = currentScreen.Menu;
        }

        public void Submit()
        {
            CursorElement element = currentCursorMenu.elements[currentCursorMenu.cursorIndex];
            if (element.Active(element)) element.Action?.Invoke();
        }

        public void ChangeScreenForward() => Turn(1);
        public void ChangeScreenBackward() => Turn(-1);

        private void Turn(int by)
        {
            if (currentPage == null || currentPage.elements.Length < 2) return;
            currentPage.pageIndex = (currentPage.pageIndex + by + currentPage.elements.Length) % currentPage.elements.Length;
            currentScreen = currentPage.elements[currentPage.pageIndex];
            currentCursorMenu = currentScreen.Menu;
        }

        /// <summary>The exit key: the app's own way back, or the end of the app.</summary>
        public virtual void OnScreenExit(InputAction.CallbackContext context) => InteractiveTerminalManager.Instance?.Exit();

        internal string Draw()
        {
            var text = new StringBuilder("\n\n").Append(currentScreen.Title.ToUpperInvariant()).Append('\n');
            if (currentScreen.Text.Length > 0) text.Append(currentScreen.Text).Append('\n');
            text.Append('\n');
            for (int at = 0; at < currentCursorMenu.elements.Length; at++)
                text.Append(at == currentCursorMenu.cursorIndex ? "> " : "  ").Append(currentCursorMenu.elements[at].GetText(49)).Append('\n');
            if (currentPage.elements.Length > 1) text.Append("\nPage ").Append(currentPage.pageIndex + 1).Append('/').Append(currentPage.elements.Length).Append('\n');
            return text.ToString();
        }
    }

    [HarmonyPatch(typeof(Terminal))]
    public class InteractiveTerminalManager : MonoBehaviour
    {
        public static InteractiveTerminalManager Instance;
        public static Dictionary<string, Func<InteractiveTerminalApplication>> registeredApplications = new Dictionary<string, Func<InteractiveTerminalApplication>>();
        public InteractiveTerminalApplication mainApplication;
        private Terminal terminal;
        private static Func<InteractiveTerminalApplication> starting;

        public static void RegisterApplication<T>(string command) where T : InteractiveTerminalApplication, new() => registeredApplications[command] = () => new T();

        // A registered word has the terminal show its help screen, and then its application takes the terminal over.
        [HarmonyPrefix, HarmonyPatch("ParsePlayerSentence")]
        private static bool Parsing(Terminal __instance, ref TerminalNode __result)
        {
            if (!registeredApplications.TryGetValue(StandIns.Words.Typed(__instance).ToLowerInvariant(), out starting)) return true;
            __result = __instance.terminalNodes.specialNodes[13];
            return false;
        }

        [HarmonyPostfix, HarmonyPatch(nameof(Terminal.LoadNewNode)), HarmonyPriority(Priority.Last)]
        private static void Loaded(Terminal __instance)
        {
            if (starting == null) return;
            var manager = new GameObject("InteractiveTerminal").AddComponent<InteractiveTerminalManager>();
            manager.terminal = __instance;
            manager.mainApplication = starting();
            starting = null;
            manager.mainApplication.terminal = __instance;
            manager.mainApplication.Initialization();
            Keybinds.cursorExitAction = new InputAction("Exit", "<Keyboard>/escape");
            Keybinds.cursorExitAction.performed += manager.mainApplication.OnScreenExit;
            Keybinds.cursorExitAction.Enable();
        }

        private void Awake() => Instance = this;

        private void LateUpdate()
        {
            string drawn = mainApplication.Draw();
            if (terminal.screenText.text == drawn) return;
            terminal.modifyingText = true;
            terminal.screenText.text = drawn;
            terminal.modifyingText = false;
            terminal.currentText = drawn;
            terminal.textAdded = 0;
        }

        /// <summary>Ends the application and gives the terminal back on its help screen.</summary>
        public void Exit()
        {
            Keybinds.cursorExitAction.Disable();
            Instance = null;
            Destroy(gameObject);
            terminal.LoadNewNode(terminal.terminalNodes.specialNodes[13]);
        }
    }
}
