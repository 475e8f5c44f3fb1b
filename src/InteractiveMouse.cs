/*
 * Makes the entries of the API's cursor menus pointable and clickable. InteractiveMouse is ticked
 * with the terminal's screen text. Once the text and the current menu have settled, it scans the
 * laid-out TextMeshPro lines, finds each menu element's name among them and records one rectangle
 * per entry; Targets hands these to steering and SpotAt hit-tests them. InteractiveTerminal
 * reaches the API's manager, current application, menu and exit keybind through reflection fields
 * that Find resolves once, so when the API is absent each accessor returns null, false or an empty
 * list instead of failing. An entry is selected by writing the menu's cursorIndex and calling the
 * application's Submit; paging and counters use named methods.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ClickableTerminal
{
    /// <summary>
    /// Points and clicks at the applications that use Interactive Terminal API's own way of
    /// choosing from a menu: a cursor beside the current entry, scrolling through a list, and
    /// pages of several screens.
    ///
    /// Nothing is written here about any of those applications in particular. The API's
    /// manager and what it is showing are read through their named fields, and each entry is
    /// found where its name is printed on the screen.
    /// </summary>
    internal class InteractiveMouse
    {
        /// <summary>The entries found on the screen, each where it is printed.</summary>
        private readonly List<HotSpot> spots = new List<HotSpot>();
        /// <summary>
        /// Reused by LineText for every line of a scan.
        /// </summary>
        private readonly StringBuilder builder = new StringBuilder();
        private static readonly Regex Tags = new Regex(@"<[^>]+>", RegexOptions.Compiled);
        /// <summary>
        /// The screen text and menu seen last, and the ticks left before a scan; any change to
        /// either one restarts the countdown.
        /// </summary>
        private string scanned;
        private object scannedMenu;
        private int scanIn;

        /// <summary>
        /// True once, when the menu the cursor is in has changed.
        /// </summary>
        private bool screenChanged;

        /// <summary>
        /// Reads and clears the flag, so only the first caller after a menu change sees true.
        /// </summary>
        internal bool TakeScreenChange()
        {
            bool changed = screenChanged;
            screenChanged = false;
            return changed;
        }

        /// <summary>
        /// With scanned cleared, the next Tick sees a different screen and rescans. With
        /// scannedMenu cleared, a present menu also reports a screen change.
        /// </summary>
        internal void Reset()
        {
            spots.Clear();
            scanned = null;
            scannedMenu = null;
        }

        internal void Tick(string screen, TMP_Text text)
        {
            object app = InteractiveTerminal.Application();
            object menu = InteractiveTerminal.Menu(app);
            // Only a new menu object counts as a screen change; new text within the same menu just
            // triggers a rescan.
            if (menu != scannedMenu)
            {
                screenChanged = true;
            }
            if (screen != scanned || menu != scannedMenu)
            {
                scanned = screen;
                scannedMenu = menu;
                scanIn = 2;
            }
            // The scan runs on the tick after the last change. A change sets 2 and this decrement
            // takes it to 1; the next quiet tick reaches 0 and scans. Another change in between
            // starts the count over.
            if (scanIn > 0 && --scanIn == 0)
            {
                Scan(text, app, menu);
            }
        }

        /// <summary>
        /// Offers each found entry to steering as an App-zone target, in the text's own
        /// coordinates.
        /// </summary>
        internal void Targets(RectTransform frame, Steering steering)
        {
            foreach (HotSpot spot in spots)
            {
                // Just inside the entry's left edge, so the line is what is under them rather
                // than the marker printed one character to its left.
                Vector2 point = new Vector2(Mathf.Lerp(spot.Area.xMin, spot.Area.xMax, 0.12f), spot.Area.center.y);
                steering.Add(frame, spot.Space, point, Zone.App);
            }
        }

        internal HotSpot SpotAt(Vector3 world)
        {
            foreach (HotSpot spot in spots)
            {
                // The world point is brought into the text's local space, where the areas were
                // measured. The first match in screen order wins, and null means no entry is under
                // the point.
                if (spot.Area.Contains(spot.Space.InverseTransformPoint(world)))
                {
                    return spot;
                }
            }
            return null;
        }

        private void Scan(TMP_Text text, object app, object menu)
        {
            // Cleared first, so a screen that cannot be read leaves no stale spots.
            spots.Clear();
            Array elements = InteractiveTerminal.Elements(menu);
            TMP_TextInfo info = text.textInfo;
            if (elements == null || info == null || info.lineInfo == null || info.characterInfo == null)
            {
                return;
            }
            // TextMeshPro's lineInfo array can be longer than lineCount, so only the counted lines
            // are read.
            int lines = Mathf.Min(info.lineCount, info.lineInfo.Length);
            string[] printed = new string[lines];
            for (int line = 0; line < lines; line++)
            {
                printed[line] = LineText(info, info.lineInfo[line]);
            }

            // Each entry is found where its own name is printed, after wherever the last one
            // was, so two entries with the same start of name do not land on the same line.
            List<int> first = new List<int>();
            List<int> matched = new List<int>();
            int searchFrom = 0;
            for (int index = 0; index < elements.Length; index++)
            {
                object element = elements.GetValue(index);
                string name = element != null ? InteractiveTerminal.TextOf(element) : null;
                string needle = name != null ? Key(name) : "";
                // Elements that are null or have no printed name are skipped and do not move the
                // search forward.
                if (needle.Length == 0)
                {
                    continue;
                }
                // An element whose name is found on no remaining line gets no spot, and searchFrom
                // stays where it was for the next element.
                for (int line = searchFrom; line < lines; line++)
                {
                    if (printed[line].Contains(needle))
                    {
                        first.Add(line);
                        matched.Add(index);
                        searchFrom = line + 1;
                        break;
                    }
                }
            }

            for (int which = 0; which < first.Count; which++)
            {
                int index = matched[which];
                object element = elements.GetValue(index);
                int start = first[which];
                int end = which + 1 < first.Count ? first[which + 1] - 1 : start;
                if (which + 1 == first.Count)
                {
                    // The last entry: into any description written under its name too, up to the
                    // page's own line.
                    while (end + 1 < lines && HasWords(printed[end + 1]) && !printed[end + 1].Contains("Page "))
                    {
                        end++;
                    }
                }
                while (end > start && !HasWords(printed[end]))
                {
                    end--;
                }
                // Entries that cannot be selected still get a spot, but with no hover, click or
                // scroll, so they are found but do nothing.
                bool activatable = InteractiveTerminal.CanSelect(element);
                HotSpot spot = new HotSpot { Space = text.rectTransform, Area = AreaOf(text, info, start, end) };
                if (activatable)
                {
                    // Hovering moves the menu cursor; clicking moves it and then submits.
                    spot.Hover = () => InteractiveTerminal.Select(menu, index);
                    spot.Click = () => { InteractiveTerminal.Select(menu, index); InteractiveTerminal.Submit(app); };
                    if (InteractiveTerminal.HasCounter(element))
                    {
                        // Scrolling only steps the entry's counter, and only when the entry shows
                        // one.
                        spot.Scroll = up => InteractiveTerminal.Count(element, up);
                    }
                }
                spots.Add(spot);
            }
        }

        // The same clip the menu rows use, so that a row the API cut down to fit the screen is
        // found under its printed name rather than its full one.
        private static string Key(string name)
        {
            // Example: a name "Upgrade Flashlight Battery", with tags and any second line removed,
            // is clipped to "Upgrade Flashl". A clip that ends on a space loses the space in
            // TrimEnd.
            string plain = Tags.Replace(name, "").Split('\n')[0].Trim();
            return (plain.Length > 14 ? plain.Substring(0, 14) : plain).TrimEnd();
        }

        private string LineText(TMP_TextInfo info, TMP_LineInfo line)
        {
            builder.Clear();
            // The last index is clamped to the character array, so a line that reaches past it is
            // cut short instead of throwing.
            for (int at = line.firstCharacterIndex, end = Mathf.Min(line.lastCharacterIndex, info.characterInfo.Length - 1); at <= end; at++)
            {
                builder.Append(info.characterInfo[at].character);
            }
            return builder.ToString();
        }

        /// <summary>
        /// A line has words when any character is a letter or a digit; rule lines and blank lines
        /// do not.
        /// </summary>
        private static bool HasWords(string line)
        {
            foreach (char character in line)
            {
                if (char.IsLetterOrDigit(character))
                {
                    return true;
                }
            }
            return false;
        }

        private static Rect AreaOf(TMP_Text text, TMP_TextInfo info, int first, int last)
        {
            // The width comes from the visible characters of every line in the range, so leading
            // spaces and indents are left out.
            float left = float.MaxValue, right = float.MinValue;
            for (int line = first; line <= last; line++)
            {
                TMP_LineInfo lineInfo = info.lineInfo[line];
                for (int at = lineInfo.firstCharacterIndex, end = Mathf.Min(lineInfo.lastCharacterIndex, info.characterInfo.Length - 1); at <= end; at++)
                {
                    if (char.IsWhiteSpace(info.characterInfo[at].character))
                    {
                        continue;
                    }
                    left = Mathf.Min(left, info.characterInfo[at].bottomLeft.x);
                    right = Mathf.Max(right, info.characterInfo[at].topRight.x);
                }
            }
            // If no character is visible, the area collapses to zero width at x = 0.
            if (left > right)
            {
                left = right = 0f;
            }
            // The height runs from the first line's ascender down to the last line's descender
            // with y growing upward, so the Rect starts at the bottom.
            float top = info.lineInfo[first].ascender;
            float bottom = info.lineInfo[last].descender;
            return new Rect(left, bottom, right - left, top - bottom);
        }
    }

    internal static class InteractiveTerminal
    {
        /// <summary>
        /// Set before the lookups, so a missing type is not searched for again.
        /// </summary>
        private static bool looked;
        /// <summary>
        /// Reflection handles for the manager's singleton, its registered applications, its main
        /// application and the exit keybind. Each one stays null when it is not found.
        /// </summary>
        private static FieldInfo instance, applications, application, exitAction;
        /// <summary>
        /// Frame of the last PressExitKey; it starts far back so that PressingKey is false until
        /// the first press.
        /// </summary>
        private static int pressedAt = -100;

        // The key pressed by PressExitKey, and the ticks left until it is let go.
        private static InputControl<float> held;
        private static int releaseIn;

        /// <summary>
        /// True for a few frames after this side pressed the API's exit key.
        /// </summary>
        internal static bool PressingKey
        {
            // Covers six frames, counting the frame of the press.
            get { return Time.frameCount - pressedAt < 6; }
        }

        /// <summary>
        /// Runs the handlers subscribed to the API's exit action, as pressing its key would.
        /// </summary>
        internal static bool RunExitHandlers()
        {
            Find();
            try
            {
                InputAction exit = exitAction != null ? exitAction.GetValue(null) as InputAction : null;
                // Reads the input action's private list of performed callbacks; without that list
                // nothing runs and false is returned.
                object events = exit != null ? AccessTools.Field(typeof(InputAction), "m_OnPerformed")?.GetValue(exit) : null;
                if (events == null)
                {
                    return false;
                }
                // The list is read through its length and indexer properties, and entries that are
                // not callback delegates are skipped.
                int count = (int)events.GetType().GetProperty("length").GetValue(events, null);
                PropertyInfo item = events.GetType().GetProperty("Item");
                List<Action<InputAction.CallbackContext>> handlers = new List<Action<InputAction.CallbackContext>>();
                for (int at = 0; at < count; at++)
                {
                    if (item.GetValue(events, new object[] { at }) is Action<InputAction.CallbackContext> handler)
                    {
                        handlers.Add(handler);
                    }
                }
                // All handlers are gathered before any of them runs, so a handler that changes the
                // subscriptions does not change the set being called.
                foreach (Action<InputAction.CallbackContext> handler in handlers)
                {
                    // Each handler gets a default context because no real input event is behind
                    // the call.
                    handler.Invoke(default(InputAction.CallbackContext));
                }
                return handlers.Count > 0;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning("Interactive Terminal API: could not run its exit handlers: " + (exception.InnerException ?? exception).Message);
                return false;
            }
        }

        /// <summary>
        /// Presses the API's own exit key through the input system, and lets it go again a
        /// couple of ticks later.
        /// </summary>
        internal static bool PressExitKey()
        {
            Find();
            try
            {
                InputAction exit = exitAction != null ? exitAction.GetValue(null) as InputAction : null;
                // Only the first control bound to the action is pressed, and only if it carries a
                // float value; otherwise the method returns false.
                InputControl<float> control = exit != null && exit.controls.Count > 0 ? exit.controls[0] as InputControl<float> : null;
                if (control == null)
                {
                    return false;
                }
                // Presses now and leaves the release to Tick, two calls later.
                Queue(control, 1f);
                held = control;
                releaseIn = 2;
                pressedAt = Time.frameCount;
                return true;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning("Interactive Terminal API: could not press its exit key: " + exception.Message);
                return false;
            }
        }

        internal static void Tick()
        {
            // releaseIn goes from 2 to 1 on the first Tick and to 0 on the second, which queues
            // the release. A failing release is ignored, and the key is forgotten either way.
            if (held != null && --releaseIn <= 0)
            {
                try
                {
                    Queue(held, 0f);
                }
                catch (Exception) { }
                held = null;
            }
        }

        private static void Queue(InputControl<float> control, float value)
        {
            // StateEvent.From copies the device's current state into a temporary event, so only
            // this control's value changes in it. The temporary buffer is released when the block
            // ends.
            using (Unity.Collections.NativeArray<byte> buffer = UnityEngine.InputSystem.LowLevel.StateEvent.From(control.device, out UnityEngine.InputSystem.LowLevel.InputEventPtr eventPointer, Unity.Collections.Allocator.Temp))
            {
                control.WriteValueIntoEvent(value, eventPointer);
                InputSystem.QueueEvent(eventPointer);
            }
        }

        /// <summary>
        /// True while the API's manager exists.
        /// </summary>
        internal static bool Running()
        {
            return Manager() != null;
        }

        /// <summary>
        /// The registered application name that matches the command, whatever its case.
        /// </summary>
        internal static string Registered(string command)
        {
            // Returns the first name that is equal ignoring case, or null when none is registered
            // or the API is absent.
            foreach (string name in Commands())
            {
                if (string.Equals(name, command, StringComparison.OrdinalIgnoreCase))
                {
                    return name;
                }
            }
            return null;
        }

        internal static IEnumerable<string> Commands()
        {
            Find();
            List<string> commands = new List<string>();
            try
            {
                // The registered applications are read as a dictionary and only the keys are kept.
                // A missing field or a failed read gives an empty list, and the failure is warned
                // once.
                if (applications?.GetValue(null) is System.Collections.IDictionary registered)
                {
                    foreach (object key in registered.Keys)
                    {
                        commands.Add(key.ToString());
                    }
                }
            }
            catch (Exception exception)
            {
                Plugin.WarnOnce("Could not read the Interactive Terminal API applications: " + exception.Message);
            }
            return commands;
        }

        internal static object Application()
        {
            object manager = Manager();
            // Null when the manager is gone or its main-application field was not found.
            return manager != null && application != null ? application.GetValue(manager) : null;
        }

        internal static object Menu(object app)
        {
            // Reads the field by name through Harmony's Traverse; a null app gives null.
            return app != null ? Traverse.Create(app).Field("currentCursorMenu").GetValue() : null;
        }

        internal static Array Elements(object menu)
        {
            return menu != null ? Traverse.Create(menu).Field("elements").GetValue() as Array : null;
        }

        /// <summary>
        /// An entry's name as the player sees it on the screen, from its own text when it has
        /// one, or else the name it was written with.
        /// </summary>
        internal static string TextOf(object element)
        {
            try
            {
                // Uses the element's GetText(int) result first; a blank result or any failure
                // falls back to its Name property.
                MethodInfo read = element.GetType().GetMethod("GetText", new[] { typeof(int) });
                if (read != null)
                {
                    string text = read.Invoke(element, new object[] { 49 }) as string;
                    if (!string.IsNullOrWhiteSpace(text))
                    {
                        return text;
                    }
                }
            }
            catch (Exception) { }
            return Traverse.Create(element).Property("Name").GetValue() as string;
        }

        internal static bool CanSelect(object element)
        {
            if (element == null)
            {
                return false;
            }
            // The Active delegate, when present, is called with the element itself; an element
            // with no delegate counts as enabled.
            Delegate active = Traverse.Create(element).Property("Active").GetValue() as Delegate;
            bool enabled = active == null || (bool)active.DynamicInvoke(element);
            // A disabled entry stays selectable unless its SelectInactive is false, and a missing
            // SelectInactive counts as true. So only a null element, or one that is both inactive
            // and set not to select when inactive, returns false.
            return enabled || (Traverse.Create(element).Property("SelectInactive").GetValue() as bool? ?? true);
        }

        internal static void Select(object menu, int index)
        {
            // Moves the cursor by writing the field directly, with no range check on index.
            Traverse.Create(menu).Field("cursorIndex").SetValue(index);
        }

        internal static void Submit(object app)
        {
            Call(app, "Submit");
        }

        /// <summary>
        /// True when the API's own pager can move between this screen and another one of the
        /// same page. Single-screen pages never can.
        /// </summary>
        internal static bool HasPages(object app)
        {
            if (app == null)
            {
                return false;
            }
            // The page's elements are its screens; a page with fewer than two has nothing to
            // change to.
            object page = Traverse.Create(app).Field("currentPage").GetValue();
            Array pages = page != null ? Traverse.Create(page).Field("elements").GetValue() as Array : null;
            if (pages == null || pages.Length < 2)
            {
                return false;
            }
            object current = Traverse.Create(app).Field("currentScreen").GetValue();
            // A missing pageIndex reads as 0. The current screen must be the one at that index, or
            // the result is false.
            int index = Traverse.Create(page).Field("pageIndex").GetValue() as int? ?? 0;
            return index >= 0 && index < pages.Length && current == pages.GetValue(index);
        }

        internal static bool Page(object app, bool forward)
        {
            // Changes the screen only when HasPages holds. True means the method was found and
            // ran.
            return HasPages(app) && Call(app, forward ? "ChangeScreenForward" : "ChangeScreenBackward");
        }

        internal static bool HasCounter(object element)
        {
            // Needs both an IncrementCounter method and ShowCounter set to true; a missing
            // ShowCounter counts as false.
            return element != null && element.GetType().GetMethod("IncrementCounter") != null && (Traverse.Create(element).Property("ShowCounter").GetValue() as bool? ?? false);
        }

        internal static void Count(object element, bool up)
        {
            Call(element, up ? "IncrementCounter" : "DecrementCounter");
        }

        internal static void Exit(object app)
        {
            Call(app, "OnScreenExit", default(InputAction.CallbackContext));
        }

        private static bool Call(object target, string method, params object[] arguments)
        {
            try
            {
                // Looks up an instance method by name, public or not. A missing target or method
                // gives false without a warning, and an overloaded name makes GetMethod throw,
                // which is caught below.
                MethodInfo entry = target != null ? target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) : null;
                if (entry == null)
                {
                    return false;
                }
                entry.Invoke(target, arguments);
                return true;
            }
            catch (Exception exception)
            {
                Plugin.Log.LogWarning("Interactive Terminal API: " + method + " failed: " + (exception.InnerException ?? exception).Message);
                return false;
            }
        }

        private static object Manager()
        {
            Find();
            try
            {
                UnityEngine.Object value = instance != null ? instance.GetValue(null) as UnityEngine.Object : null;
                // The comparison uses UnityEngine.Object's overloaded equality, so a destroyed
                // manager reads as null, not only an unset field.
                return value != null ? value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static void Find()
        {
            if (looked)
            {
                return;
            }
            looked = true;
            // The manager type and the keybind type are looked up separately, so either one can be
            // found without the other.
            Type manager = Reflect.Find("InteractiveTerminalAPI.UI.InteractiveTerminalManager");
            if (manager != null)
            {
                instance = AccessTools.Field(manager, "Instance");
                applications = AccessTools.Field(manager, "registeredApplications");
                application = AccessTools.Field(manager, "mainApplication");
            }
            Type keybinds = Reflect.Find("InteractiveTerminalAPI.Input.Keybinds");
            if (keybinds != null)
            {
                exitAction = AccessTools.Field(keybinds, "cursorExitAction");
            }
        }
    }
}
