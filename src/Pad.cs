using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ClickableTerminal;

/// <summary>
/// A gamepad's buttons, named the way the pad itself names them - Xbox letters, a
/// PlayStation's shapes or a Nintendo pad's letters, whichever kind of pad last pressed one.
/// Only ever consulted where a hint already exists to carry a name.
/// </summary>
internal static class Pad
{
    // The buttons a terminal asks for, by their index into the press record.
    internal const int South = 0, West = 1, East = 3;

    /// <summary>
    /// Pressed has ten slots, so every button index here has to stay between 0 and 9.
    /// </summary>
    internal const int Select = 4, LeftShoulder = 5, RightShoulder = 6, LeftTrigger = 7,
                       RightTrigger = 8, RightStick = 9;

    /// <summary>Each kind of pad's names for the click, the right click and the wheel's buttons, in that order.</summary>
    private static readonly string[] Xbox        = ["A", "X", "Y"];
    /// <summary>
    /// Index 0 is the click, 1 the right click and 2 the wheel, matching the indices Words uses.
    /// </summary>
    private static readonly string[] PlayStation = ["Cross", "Square", "Triangle"];

    // The Switch's own labels cross over - its south face is B.
    private static readonly string[] Nintendo    = ["B", "Y", "X"];

    /// <summary>The last pad's names - null until a pad has been pressed, and again on a mouse move, which says someone is back at the desk.</summary>
    internal static string[] Names { get; private set; }

    /// <summary>Whether hints are saying a pad's name for its buttons this frame.</summary>
    internal static bool InUse => Names != null;

    /// <summary>
    /// Going back to the mouse a hint reads the mouse's own words again.
    /// </summary>
    internal static void MouseMoved() => Names = null;

    /// <summary>
    /// Rewrites a hint's spelled-out click words for the pad's buttons, while a pad is in use.
    /// </summary>
    internal static string Words(string hint)
    {
        string[] names = Names;
        if (names == null)
            return hint;

        // An inline sprite where there is one for the button - its name everywhere else.
        string Key(int button, int name) => PadIcons.Markup(button) ?? names[name] + ":";

        // Replace is ordinal and case-sensitive, so "Click:" never matches the lowercase click
        // inside "Right click:".
        return hint.Replace("Right click:", Key(PadIcons.West, 1))
                   .Replace("Right:", Key(PadIcons.West, 1))
                   .Replace("Wheel:", Key(PadIcons.North, 2))
                   .Replace("Click:", Key(PadIcons.South, 0))
                   .Replace("Click to", (PadIcons.Markup(PadIcons.South) ?? names[0]) + " to");
    }

    /// <summary>The pad just used names the buttons from now on.</summary>
    private static void Using(Gamepad pad) => Names =
        pad.GetType().Name.Contains("DualShock") || pad.GetType().Name.Contains("DualSense") ? PlayStation :
        pad.GetType().Name.Contains("Switch") ? Nintendo :
        Xbox;

    /// <summary>
    /// Whether any connected pad had one of a button pressed this frame.
    /// </summary>
    internal static bool Press(int button, Func<Gamepad, UnityEngine.InputSystem.Controls.ButtonControl> pick)
    {
        // Only the first pad found pressing counts, and it becomes the pad whose names are used.
        foreach (Gamepad pad in Gamepad.all)
            if (pick(pad).wasPressedThisFrame)
            {
                Using(pad);

                // A second read of the same press within a moment is not a new press.
                bool doubled = Time.unscaledTime - Pressed[button] < 0.2f;
                // The time is stored even for a doubled press, so presses kept under 0.2 s apart
                // keep being dropped.
                Pressed[button] = Time.unscaledTime;
                return !doubled;
            }

        return false;
    }

    // When each button last counted as pressed.
    private static readonly float[] Pressed = new float[10];

    /// <summary>Whether any connected pad holds one of a button down - for a click the player counts in hand.</summary>
    internal static bool Held(Func<Gamepad, UnityEngine.InputSystem.Controls.ButtonControl> pick)
    {
        foreach (Gamepad pad in Gamepad.all)
            if (pick(pad).isPressed)
            {
                // Holding a button also switches the names to this pad.
                Using(pad);
                return true;
            }

        return false;
    }

    /// <summary>
    /// The way a stick is pushed, from whichever connected pad is pushing it furthest. A clear
    /// push names the pad too.
    /// </summary>
    internal static Vector2 Stick(Func<Gamepad, UnityEngine.InputSystem.Controls.StickControl> pick)
    {
        Vector2 furthest = Vector2.zero;

        foreach (Gamepad pad in Gamepad.all)
        {
            Vector2 push = pick(pad).ReadValue();
            // On a tie, the earlier pad's push is kept.
            if (push.sqrMagnitude > furthest.sqrMagnitude)
            {
                furthest = push;
                // 0.04 is 0.2 squared, so a push shorter than 0.2 still counts for the result but
                // leaves the names as they were.
                if (furthest.sqrMagnitude > 0.04f) Using(pad);
            }
        }

        return furthest;
    }
}
