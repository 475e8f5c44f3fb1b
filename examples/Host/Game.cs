using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace Host;

/// <summary>
/// The game as BepInEx and Lethal Company would run it, with the stand-ins: the plugins loaded, the world built, the
/// player at the terminal. A line of what the player does at a time; the screen read back as the drawn texts.
/// </summary>
public class Game
{
    public Terminal Terminal { get; private set; }
    public string Root { get; private set; }

    /// <summary>Starts BepInEx with ClickableTerminal and the mods given, builds the world and puts the player at the terminal.</summary>
    public static Game Start(string root, params Type[] mods)
    {
        Frames.Reset();
        Chainloader.Reset();
        new Harmony("host").UnpatchAll();
        Paths.SetGameRoot(root);
        ES3.Folder = Path.Combine(root, "saves");
        UnityEngine.InputSystem.InputSystem.AddDesktop();
        Chainloader.Start(new[] { typeof(ClickableTerminal.Plugin) }.Concat(mods).ToArray());
        var game = new Game { Root = root, Terminal = World.Build() };
        Frames.Run(2);
        game.Terminal.BeginUsingTerminal();
        Frames.Run(3);
        return game;
    }

    /// <summary>The stand-in of another mod, by its name, GUID or class name, spaces ignored (see stubs/Mods).</summary>
    /// <remarks>A mod in an assembly of its own, named as the mod without spaces, is loaded only when it is asked for.</remarks>
    public static Type Mod(string name)
    {
        name = name.Replace(" ", "");
        Assembly mods = File.Exists(Path.Combine(AppContext.BaseDirectory, name + ".dll")) ? Assembly.Load(name) : typeof(StandIns.Words).Assembly;
        return mods.GetTypes().FirstOrDefault(type => type.GetCustomAttribute<BepInPlugin>() is BepInPlugin plugin
            && new[] { plugin.Name, plugin.GUID, type.Name }.Any(each => string.Equals(each.Replace(" ", ""), name, StringComparison.OrdinalIgnoreCase)))
            ?? throw new ArgumentException("No stand-in for the mod " + name);
    }

    /// <summary>Does what one line says, as the player would.</summary>
    public void Do(string line)
    {
        line = line.Trim();
        string word = line.Split(' ')[0].ToLowerInvariant(), rest = line.Length > word.Length ? line.Substring(word.Length).Trim() : "";
        switch (word)
        {
            case "click": Click(rest, Mouse.current.leftButton); break;
            case "right": Click(rest, Mouse.current.rightButton); break;
            case "drag": Drag(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "wheel":
                int notches = int.Parse(rest);
                for (int i = 0; i < Math.Abs(notches); i++) { Mouse.current.scroll.SetValue(new Vector2(0, notches > 0 ? 120 : -120)); Frames.Run(1); Frames.Run(10); }
                break;
            case "key": Press(Keyboard.current[Enum.Parse<Key>(rest, true)]); break;
            case "pad": Pad(rest.ToLowerInvariant()); break;
            case "wait": Frames.RunSeconds(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)); break;
            case "quit": Terminal.QuitTerminal(); Frames.Run(2); break;
            case "enter": Terminal.BeginUsingTerminal(); Frames.Run(3); break;
            default: Type(line); break;
        }
    }

    /// <summary>Typed on the terminal, then Enter: the game's input field submits it.</summary>
    public void Type(string text)
    {
        Terminal.screenText.text += text;
        Frames.Run(1);
        Press(Keyboard.current.enterKey);
    }

    private static void Press(ButtonControl button)
    {
        button.SetValue(1);
        Frames.Run(1);
        button.SetValue(0);
        Frames.Run(2);
    }

    private void Pad(string name)
    {
        if (Gamepad.all.Count == 0) Gamepad.Connect(new Gamepad());
        Gamepad pad = Gamepad.all[0];
        Vector2Control stick = name.StartsWith("stick") ? pad.leftStick : name.StartsWith("scroll") ? pad.rightStick : null;
        if (stick != null)
        {
            Vector2 push = name.EndsWith("up") ? Vector2.up : name.EndsWith("down") ? Vector2.down : name.EndsWith("left") ? Vector2.left : Vector2.right;
            stick.SetValue(push);
            Frames.Run(1);
            stick.SetValue(Vector2.zero);
            Frames.Run(2);
            return;
        }
        ButtonControl button = name switch
        {
            "south" => pad.buttonSouth, "east" => pad.buttonEast, "west" => pad.buttonWest, "north" => pad.buttonNorth,
            "select" => pad.selectButton, "start" => pad.startButton, "lb" => pad.leftShoulder, "rb" => pad.rightShoulder,
            "lt" => pad.leftTrigger, "rt" => pad.rightTrigger, "rstick" => pad.rightStickButton,
            "up" => pad.dpad.up, "down" => pad.dpad.down, "left" => pad.dpad.left, "right" => pad.dpad.right,
            _ => throw new ArgumentException("No such pad control: " + name)
        };
        Press(button);
    }

    /// <summary>Moves the mouse until the pointer is over the drawn words, then presses the button.</summary>
    public void Click(string words, ButtonControl button)
    {
        MoveTo(Find(words) ?? throw new InvalidOperationException("Nothing on the screen reads \"" + words + "\":\n" + Screen()));
        Press(button);
    }

    /// <summary>Moves the pointer onto the scrollbar shown last, holds the left button, moves the mouse by dy and lets go.</summary>
    public void Drag(float dy)
    {
        RectTransform thumb = Resources.FindObjectsOfTypeAll<UnityEngine.UI.Image>().LastOrDefault(image => image.name == "Thumb"
            && image.gameObject.activeInHierarchy)?.rectTransform ?? throw new InvalidOperationException("No scrollbar is shown.");
        Vector3 start = thumb.TransformPoint(thumb.rect.center);
        MoveTo(start);
        Mouse.current.leftButton.SetValue(1);
        Frames.Run(1);
        MoveTo(start + new Vector3(0, dy));
        Mouse.current.leftButton.SetValue(0);
        Frames.Run(2);
    }

    private void MoveTo(Vector3 target)
    {
        Transform pointer = Pointer();
        float ratio = 1f;
        for (int step = 0; step < 12; step++)
        {
            Vector3 off = target - pointer.position;
            if (off.sqrMagnitude < 0.25f)
            {
                if (step > 0) break;
                off.x += 1;   // a player moves the mouse to click, which shows a pointer hidden by typing
            }
            Vector3 before = pointer.position;
            Mouse.current.delta.SetValue(new Vector2(off.x, off.y) / ratio);
            Frames.Run(1);
            Vector3 moved = pointer.position - before;
            if (Math.Abs(off.x) > 1 && Math.Abs(moved.x) > 0.01f) ratio = Math.Max(0.05f, ratio * moved.x / off.x);
            else if (Math.Abs(off.y) > 1 && Math.Abs(moved.y) > 0.01f) ratio = Math.Max(0.05f, ratio * moved.y / off.y);
        }
    }

    /// <summary>The plugin's pointer on the terminal.</summary>
    public Transform Pointer() => Resources.FindObjectsOfTypeAll<UnityEngine.UI.RawImage>()
        .First(image => image.gameObject.name == "ClickableTerminalCursor").transform;

    /// <summary>The world point in the middle of the drawn words: the shortest text that holds them, the one drawn on top first.</summary>
    /// <remarks>"WORDS #N" is the Nth text that holds them, in the order the screen lists them.</remarks>
    public Vector3? Find(string words)
    {
        var numbered = System.Text.RegularExpressions.Regex.Match(words, @"^(.+) #(\d+)$");
        words = numbered.Success ? numbered.Groups[1].Value : words;
        IEnumerable<TMP_Text> texts = numbered.Success
            ? Listed().Where(text => TMP_Text.Plain(text.text).Contains(words, StringComparison.OrdinalIgnoreCase)).Skip(int.Parse(numbered.Groups[2].Value) - 1).Take(1)
            : Drawn().Reverse().OrderBy(text => TMP_Text.Plain(text.text).Length);
        foreach (TMP_Text text in texts)
        {
            string plain = TMP_Text.Plain(text.text);
            int at = plain.IndexOf(words, StringComparison.OrdinalIgnoreCase);
            if (at < 0) continue;
            TMP_TextInfo info = text.textInfo;
            TMP_CharacterInfo first = info.characterInfo[at], last = info.characterInfo[at + words.Length - 1];
            var middle = new Vector3((first.bottomLeft.x + last.topRight.x) / 2, (first.bottomLeft.y + first.topRight.y) / 2);
            return text.rectTransform.TransformPoint(middle);
        }
        return null;
    }

    /// <summary>The texts drawn on the terminal now: active, and not see-through.</summary>
    public IEnumerable<TMP_Text> Drawn()
    {
        Transform screen = Terminal.screenText.transform.root;
        return screen.GetComponentsInChildren<TMP_Text>().Where(text => text.enabled && text.color.a > 0.01f
            && TMP_Text.Plain(text.text).Trim().Length > 0 && (text.GetComponentInParent<CanvasGroup>() is not CanvasGroup group || group.alpha > 0));
    }

    /// <summary>What the terminal shows: the drawn texts top to bottom, left to right, and the pointer's place.</summary>
    public string Screen()
    {
        var shown = new StringBuilder();
        foreach (TMP_Text text in Listed())
            shown.Append(TMP_Text.Plain(text.text).Trim().Replace("\n", "\n    ")).Append('\n');
        Transform pointer = Pointer();
        shown.Append(pointer.gameObject.activeInHierarchy ? $"[pointer at {pointer.position}]" : "[pointer hidden]");
        return shown.ToString();
    }

    private IEnumerable<TMP_Text> Listed() => Drawn().OrderByDescending(text => Math.Round(Top(text).y / 4)).ThenBy(text => Top(text).x);

    private static Vector3 Top(TMP_Text text) => text.rectTransform.TransformPoint(new Vector3(text.rectTransform.rect.xMin, text.rectTransform.rect.yMax));
}
