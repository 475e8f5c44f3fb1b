// Stand-in for Unity's Input System (UnityEngine.InputSystem, its Controls and LowLevel) and Unity.Collections'
// NativeArray: devices whose controls the host sets each frame, presses counted per frame, actions with handlers,
// and an event queue that is applied at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        /// <summary>
        /// Length and allocator are ignored and no memory is held, so Dispose frees nothing;
        /// Unity's NativeArray allocates length elements.
        /// </summary>
        public NativeArray(int length, Allocator allocator) { }
        public void Dispose() { }
    }
}

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu, Escape,
        LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock, NumLock,
        PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12
    }

    public class InputControl
    {
        public string name { get; internal set; }
        public InputDevice device { get; internal set; }
        internal virtual void EndFrame() { }
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        public abstract TValue ReadValue();
        public abstract void WriteValueIntoEvent(TValue value, InputEventPtr eventPtr);
    }

    public class InputDevice : InputControl
    {
        internal readonly List<InputControl> Controls = new List<InputControl>();
        protected T Add<T>(string controlName) where T : InputControl, new()
        {
            var control = new T { name = controlName, device = this };
            Controls.Add(control);
            return control;
        }
        public InputControl Control(string controlName) => Controls.FirstOrDefault(control => string.Equals(control.name, controlName, StringComparison.OrdinalIgnoreCase));
    }

    public class Mouse : InputDevice
    {
        public static Mouse current { get; set; }
        public readonly Vector2Control delta, scroll;
        public readonly ButtonControl leftButton, rightButton;
        public Mouse()
        {
            name = "Mouse";
            delta = Add<DeltaControl>("delta"); scroll = Add<DeltaControl>("scroll");
            leftButton = Add<ButtonControl>("leftButton"); rightButton = Add<ButtonControl>("rightButton");
        }
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; set; }
        private readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public readonly AnyKeyControl anyKey;
        public Keyboard()
        {
            name = "Keyboard";
            foreach (Key key in Enum.GetValues(typeof(Key)))
                if (key != Key.None) keys[key] = Add<KeyControl>(char.ToLowerInvariant(key.ToString()[0]) + key.ToString().Substring(1));
            anyKey = Add<AnyKeyControl>("anyKey");
            anyKey.Keys = keys.Values.ToList();
        }
        public KeyControl this[Key key] => keys[key];
        public KeyControl enterKey => keys[Key.Enter];
        public KeyControl numpadEnterKey => keys[Key.NumpadEnter];
        public KeyControl leftAltKey => keys[Key.LeftAlt];
        public KeyControl rightAltKey => keys[Key.RightAlt];
        public KeyControl upArrowKey => keys[Key.UpArrow];
        public KeyControl downArrowKey => keys[Key.DownArrow];
        public KeyControl pageUpKey => keys[Key.PageUp];
        public KeyControl pageDownKey => keys[Key.PageDown];
    }

    public class Gamepad : InputDevice
    {
        private static readonly List<Gamepad> Connected = new List<Gamepad>();
        public static IReadOnlyList<Gamepad> all => Connected;
        public readonly ButtonControl buttonSouth, buttonWest, buttonNorth, buttonEast, leftShoulder, rightShoulder, leftTrigger, rightTrigger,
            selectButton, startButton, rightStickButton;
        public readonly StickControl leftStick, rightStick;
        public readonly DpadControl dpad;
        public Gamepad()
        {
            name = GetType().Name;
            buttonSouth = Add<ButtonControl>("buttonSouth"); buttonWest = Add<ButtonControl>("buttonWest");
            buttonNorth = Add<ButtonControl>("buttonNorth"); buttonEast = Add<ButtonControl>("buttonEast");
            leftShoulder = Add<ButtonControl>("leftShoulder"); rightShoulder = Add<ButtonControl>("rightShoulder");
            leftTrigger = Add<ButtonControl>("leftTrigger"); rightTrigger = Add<ButtonControl>("rightTrigger");
            selectButton = Add<ButtonControl>("select"); startButton = Add<ButtonControl>("start");
            rightStickButton = Add<ButtonControl>("rightStickPress");
            leftStick = Add<StickControl>("leftStick"); rightStick = Add<StickControl>("rightStick");
            dpad = Add<DpadControl>("dpad");
        }
        /// <summary>Plugs the pad in, as the host's player does.</summary>
        public static void Connect(Gamepad pad) { if (!Connected.Contains(pad)) Connected.Add(pad); InputSystem.Devices.Add(pad); }
        internal static void DisconnectAll() => Connected.Clear();
    }

    public static class InputSystem
    {
        internal static readonly List<InputDevice> Devices = new List<InputDevice>();
        private static readonly List<InputEventPtr> Queued = new List<InputEventPtr>();
        internal static readonly List<InputAction> Actions = new List<InputAction>();

        public static void QueueEvent(InputEventPtr eventPtr) => Queued.Add(eventPtr);

        /// <summary>Makes a keyboard and a mouse current, as a desktop has.</summary>
        public static void AddDesktop()
        {
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Devices.Add(Keyboard.current);
            Devices.Add(Mouse.current);
        }

        internal static void BeginFrame()
        {
            foreach (InputEventPtr queued in Queued.ToList())
                foreach (var written in queued.Values) written.Key.value = written.Value;
            Queued.Clear();
            foreach (InputAction action in Actions.ToList()) action.Check();
        }

        internal static void EndFrame()
        {
            foreach (InputDevice device in Devices)
                foreach (InputControl control in device.Controls) control.EndFrame();
        }

        internal static void Reset()
        {
            Devices.Clear();
            Queued.Clear();
            Actions.Clear();
            Gamepad.DisconnectAll();
            Keyboard.current = null;
            Mouse.current = null;
        }
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            public InputAction action { get; internal set; }
            public float Value { get; set; }
            /// <summary>
            /// Casts the stored Value, which Check leaves at 0, so ReadValue&lt;float&gt; gives 0
            /// and any other T throws InvalidCastException; Unity reads the value of the control
            /// that triggered the action.
            /// </summary>
            public T ReadValue<T>() where T : struct => (T)(object)Value;
        }

        /// <summary>The list of handlers, read by its length and index as the Input System's own inlined array is.</summary>
        public class CallbackArray<T>
        {
            internal readonly List<T> Items = new List<T>();
            public int length => Items.Count;
            public T this[int index] => Items[index];
        }

        private readonly CallbackArray<Action<CallbackContext>> m_OnPerformed = new CallbackArray<Action<CallbackContext>>();
        private readonly string binding;
        private bool wasPressed;
        public bool enabled { get; private set; }

        public InputAction(string name = null, string binding = null) { this.binding = binding; }

        public event Action<CallbackContext> performed
        {
            add => m_OnPerformed.Items.Add(value);
            remove => m_OnPerformed.Items.Remove(value);
        }

        /// <summary>The controls of the binding, such as "&lt;Keyboard&gt;/escape", on the devices there are now.</summary>
        public IReadOnlyList<InputControl> controls
        {
            get
            {
                if (string.IsNullOrEmpty(binding)) return new InputControl[0];
                string[] parts = binding.Split('/');
                string layout = parts[0].Trim('<', '>');
                // Only the layout and one control name are taken from the path, and "Gamepad"
                // matches every Gamepad subtype; Unity's paths also reach deeper children, usages
                // and wildcards.
                return InputSystem.Devices.Where(device => device.name == layout || device.GetType().Name == layout || layout == "Gamepad" && device is Gamepad)
                    .Select(device => device.Control(parts[1])).Where(control => control != null).ToList();
            }
        }

        public void Enable() { enabled = true; if (!InputSystem.Actions.Contains(this)) InputSystem.Actions.Add(this); }
        public void Disable() { enabled = false; InputSystem.Actions.Remove(this); }

        internal void Check()
        {
            // Only button controls are checked, and handlers run once on the frame a press begins;
            // unlike Unity there are no started or canceled callbacks, interactions or value
            // actions.
            bool pressed = controls.OfType<ButtonControl>().Any(control => control.isPressed);
            if (pressed && !wasPressed)
                foreach (var handler in m_OnPerformed.Items.ToList()) handler(new CallbackContext { action = this });
            wasPressed = pressed;
        }
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float>
    {
        internal float value, previous;
        public override float ReadValue() => value;
        public override void WriteValueIntoEvent(float written, InputEventPtr eventPtr) => eventPtr.Values[this] = written;
        /// <summary>Sets the control as the player's hand does, until it is set again.</summary>
        public void SetValue(float written) => value = written;
        internal override void EndFrame() => previous = value;
    }

    public class ButtonControl : AxisControl
    {
        public virtual bool isPressed => value >= 0.5f;
        public virtual bool wasPressedThisFrame => value >= 0.5f && previous < 0.5f;
        public virtual bool wasReleasedThisFrame => value < 0.5f && previous >= 0.5f;
    }

    public class KeyControl : ButtonControl { }

    public class AnyKeyControl : ButtonControl
    {
        internal List<KeyControl> Keys = new List<KeyControl>();
        public override bool isPressed => Keys.Any(key => key.isPressed);
        public override bool wasPressedThisFrame => Keys.Any(key => key.wasPressedThisFrame);
        public override bool wasReleasedThisFrame => Keys.Any(key => key.wasReleasedThisFrame);
    }

    public class Vector2Control : InputControl<Vector2>
    {
        internal Vector2 value;
        public override Vector2 ReadValue() => value;
        /// <summary>
        /// Sets the control at once instead of writing into the event, so queueing the event later
        /// changes nothing for this control; Unity applies the value only when the event is
        /// processed.
        /// </summary>
        public override void WriteValueIntoEvent(Vector2 written, InputEventPtr eventPtr) => value = written;
        /// <summary>Sets the control as the player's hand does, until it is set again.</summary>
        public void SetValue(Vector2 written) => value = written;
    }

    /// <summary>A movement that counts for one frame only (the mouse's delta and scroll).</summary>
    public class DeltaControl : Vector2Control
    {
        internal override void EndFrame() => value = Vector2.zero;
    }

    public class StickControl : Vector2Control { }

    public class DpadControl : Vector2Control
    {
        public readonly ButtonControl up = new ButtonControl(), down = new ButtonControl(), left = new ButtonControl(), right = new ButtonControl();
        /// <summary>
        /// The four buttons are kept apart from the Vector2 value here, so setting one leaves the
        /// other unchanged; Unity builds the dpad's value from its up, down, left and right
        /// buttons.
        /// </summary>
        internal override void EndFrame() { up.EndFrame(); down.EndFrame(); left.EndFrame(); right.EndFrame(); }
    }
}

namespace UnityEngine.InputSystem.LowLevel
{
    public class InputEventPtr
    {
        internal readonly Dictionary<Controls.AxisControl, float> Values = new Dictionary<Controls.AxisControl, float>();
    }

    public static class StateEvent
    {
        public static Unity.Collections.NativeArray<byte> From(InputDevice device, out InputEventPtr eventPtr, Unity.Collections.Allocator allocator = Unity.Collections.Allocator.Temp)
        {
            // The event starts empty and the array holds nothing; only values later written
            // through an AxisControl's WriteValueIntoEvent take effect when it is queued, while
            // Unity copies the device's whole current state into the event.
            eventPtr = new InputEventPtr();
            return new Unity.Collections.NativeArray<byte>(0, allocator);
        }
    }
}

namespace UnityEngine.InputSystem.DualShock
{
    public class DualShockGamepad : Gamepad { }
}
