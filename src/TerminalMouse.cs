using BepInEx;
using BepInEx.Configuration;
using GameNetcodeStuff;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace ClickableTerminal;

/// <summary>
/// Puts a mouse pointer on the terminal screen: clicking the menu entries runs them the same
/// as pressing their number.
/// </summary>
internal class TerminalMouse : MonoBehaviour
{
    /// <summary>
    /// Seconds without mouse movement before the pointer hides.
    /// </summary>
    private const float HideAfter = 5f;

    /// <summary>True while the pointer is showing, which stops the mouse looking around.</summary>
    internal static bool InUse;

    /// <summary>
    /// True while the last frame's wheel movement was handled here, which holds off other
    /// mods' reaction to it.
    /// </summary>
    internal static bool WheelTaken;

    /// <summary>The instance on the terminal, read by <see cref="LineStep"/>.</summary>
    private static TerminalMouse active;

    /// <summary>Flipped by the switch key, against the setting's choice of screen.</summary>
    private static bool swapped;

    /// <summary>
    /// Set when the switch key goes down; spoiled if another key goes down before it comes up.
    /// </summary>
    private bool switchHeld;
    private bool switchSpoiled;

    private Terminal terminal;

    private RectTransform frame;
    private RectTransform cursor;
    private RawImage cursorImage;
    private RectTransform hover;
    private Image hoverImage;
    private RectTransform hoverFrame;

    private CanvasGroup gameText;
    /// <summary>
    /// One view per text scale, kept for when the scale comes back.
    /// </summary>
    private readonly Dictionary<float, MenuView> views = new();
    private readonly InteractiveMouse apps = new();
    private TopButtons buttons;
    private ScreenTweaks tweaks;
    private MenuView menu;
    private readonly Steering steering = new();

    private HotSpot lastHit;
    private HotSpot dragging;
    private MenuPage failedPage;
    private string lastShown;

    /// <summary>
    /// Frames left before the input field is focused again after a click.
    /// </summary>
    private int refocusIn;
    private bool pageShown;
    private bool appWindow;
    /// <summary>
    /// Starting 100 seconds back keeps the pointer hidden until the mouse first moves.
    /// </summary>
    private float lastMoved = -100f;
    private float lastScrolled;
    /// <summary>
    /// The scrollbar value the game's own wheel scrolling is put back to.
    /// </summary>
    private float heldScroll;
    private bool wheelWasOurs;
    private Vector2 heldStep;
    private float stepAt;
    /// <summary>
    /// NaN until the text's own top margin has been read once.
    /// </summary>
    private float textTop = float.NaN;

    /// <summary>True while our pages should be on the screen instead of the game's.</summary>
    internal static bool PagesOn => Settings.OwnPages.Value != swapped;

    /// <summary>
    /// One notch of the game's scroll on the current screen, as the travel of its scrollbar
    /// handle. 0 when the screen has nothing to scroll, or the layout is not built yet.
    /// </summary>
    internal static float LineStep()
    {
        TerminalMouse self = active;
        TMP_Text game = self != null && self.terminal != null
            && self.terminal.screenText != null ? self.terminal.screenText.textComponent : null;
        ScrollRect scroll = game != null ? game.GetComponentInParent<ScrollRect>() : null;
        if (scroll == null || scroll.content == null || scroll.viewport == null) return 0;

        // How much taller the content is than the viewport.
        float threshold = scroll.content.rect.height - scroll.viewport.rect.height;
        TMP_TextInfo info = game.textInfo;
        // Uses the first line's height, or the font size before any line is laid out.
        float line = info != null && info.lineCount > 0 ? info.lineInfo[0].lineHeight : game.fontSize;
        // A 20-high line over 400 of overflow gives 0.05. With 1 or less of overflow nothing
        // scrolls, so 0.
        return threshold > 1f ? line / threshold : 0;
    }

    private void Awake()
    {
        terminal = GetComponent<Terminal>();
        // The newest instance is the one LineStep reads.
        active = this;
        Navigator.Reset();
    }

    /// <summary>
    /// Left set, it would keep holding off the mouse look after the terminal goes away.
    /// </summary>
    private void OnDisable() { InUse = false; }

    private void OnDestroy()
    {
        tweaks?.Release();
    }

    private void Update()
    {
        try
        {
            // A failing page is remembered, so ShownPage stops drawing it and the game's text
            // shows from then on.
            Frame();
        }
        catch (Exception error)
        {
            failedPage = Navigator.Current?.Page;
            Plugin.WarnOnce($"The terminal page could not be drawn, the game's own text is shown instead: {error}");
        }
    }

    private void LateUpdate()
    {
        // After the layout has built the boxes and the scroll view has been rebuilt,
        // which both happen in Update and only then know how far a line scrolls.
        if (InUse) tweaks?.LateUpdate(pageShown);
    }

    private void Frame()
    {
        PlayerControllerB player = GameNetworkManager.Instance?.localPlayerController;
        Mouse mouse = Mouse.current;

        // Any of these missing means the terminal is not in use by this player.
        if (terminal == null || !terminal.terminalInUse || player == null || !player.inTerminalMenu
            || mouse == null || terminal.screenText == null)
        {
            // Only on the frame the terminal stops being used.
            if (InUse) { InUse = false; pageShown = false; Ui.SetActive(cursor, false); Ui.SetActive(hover, false); }
            tweaks?.KeepScreenOn();
            return;
        }

        InteractiveTerminal.Tick();
        TMP_InputField typing = terminal.screenText;
        TMP_Text text = typing.textComponent;

        // Builds the cursor, frame, menu and buttons once. Everything below relies on them.
        Build(typing, text);
        // On the first frame of use, the pointer starts in the middle.
        if (!InUse) { InUse = true; cursor.localPosition = frame.rect.center; tweaks.Opened(); }

        // Before the page is chosen, so a switch shows this same frame.
        Switch();
        bool app = InteractiveTerminal.Running();
        // Another mod has taken the input away from the field, so its text has to show.
        bool foreign = !app && !typing.interactable;
        View view = Navigator.Current;
        MenuPage page = ShownPage(view, app, foreign);
        FollowApplication(app, typing, text);
        ShowPage(page, text, foreign);

        if (pageShown)
        {
            menu.SetTyped(Commands.Typed(terminal));
            menu.Tick();
            float wheel = mouse.scroll.ReadValue().y;
            // At most one wheel step per 0.05 seconds. Wheel up moves the list two rows back.
            if (!app && Mathf.Abs(wheel) > 0.01f && Time.unscaledTime - lastScrolled > 0.05f)
            {
                lastScrolled = Time.unscaledTime;
                // A tab button under the cursor changes the page, otherwise the list scrolls.
                if (!menu.ScrollTabs(cursor.position, wheel > 0 ? -1 : 1))
                    menu.Scroll(wheel > 0 ? -2 : 2);
            }
        }

        MoveCursor(mouse);
        Keyboard keys = Keyboard.current;
        bool stepped = Steer(keys, app);
        bool enter = !app && keys != null && terminal.textAdded == 0
            && (keys.enterKey.wasPressedThisFrame || keys.numpadEnterKey.wasPressedThisFrame);
        // A typed key hides the pointer until the mouse moves again.
        if (keys != null && keys.anyKey.wasPressedThisFrame && !stepped && !enter
            && !InteractiveTerminal.PressingKey) lastMoved = -100;
        bool pad = Pad.InUse;
        // With a controller it stays visible whatever the time since the mouse moved.
        bool visible = !foreign && (pad || Time.unscaledTime - lastMoved < HideAfter);

        ShowButtons(view, app, foreign, text);
        // A drag ends when the left button is up, whatever is under the pointer.
        if (dragging != null && !mouse.leftButton.isPressed) { dragging.Holding?.Invoke(false); dragging = null; }
        // A drag keeps its spot even off it. A hidden pointer hits nothing. In an app, the top
        // buttons come before the app's own entries.
        HotSpot hit = dragging != null ? dragging
            : !visible ? null
            : !app ? SpotUnderCursor()
            : TopButtons.Under(buttons.Back, cursor.position) ? buttons.Back
            : TopButtons.Under(buttons.Menu, cursor.position) ? buttons.Menu
            : AppSpot(cursor.position);
        // With a controller, the cursor snaps to the nearest entry when it is over nothing.
        if (pad && hit == null && !foreign && SnapToNearest(app)) hit = !app ? SpotUnderCursor() : AppSpot(cursor.position);
        // Focus only moves when the spot under the pointer changes.
        if (hit != lastHit)
        {
            lastHit = hit;
            if (pageShown) menu.Focus(hit);
        }
        if (app && hit != null && hit.Hover != null) hit.Hover.Invoke();
        // In an app outside our window, only the top buttons get the highlight.
        ShowHover(app && !appWindow && hit != buttons.Back && hit != buttons.Menu ? null : hit,
            text.color);
        dragging?.Drag(cursor.position);
        ApplicationWheel(app, hit, mouse);
        cursorImage.color = text.color;
        // With a controller, the arrow hides and only the highlight shows where it is.
        Ui.SetActive(cursor, visible && !pad);

        Clicks(mouse, hit, enter, foreign, typing);
    }

    /// <summary>
    /// Switches between our pages and the game's own screen, when the switch key comes back
    /// up or the right stick is pressed.
    /// </summary>
    private void Switch()
    {
        Keyboard keys = Keyboard.current;
        Key key = Settings.SwitchKey.Value;
        bool toggle = false;
        // The key switches when it comes back up, unless another key went down while it was held.
        if (keys != null && key != Key.None)
        {
            // Either Alt counts for an Alt key setting.
            bool alt = key == Key.LeftAlt || key == Key.RightAlt;
            bool held = alt ? keys.leftAltKey.isPressed || keys.rightAltKey.isPressed : keys[key].isPressed;
            if (held && !switchHeld)
            {
                switchHeld = true;
                switchSpoiled = false;
            }
            else if (held ? keys.anyKey.wasPressedThisFrame
                    && !(alt ? keys.leftAltKey.wasPressedThisFrame
                    || keys.rightAltKey.wasPressedThisFrame : keys[key].wasPressedThisFrame)
                  || !Application.isFocused
                : switchHeld)
            {
                // A key went down while the switch was going (Shift+T), or they clicked away.
                if (held) switchSpoiled = true;
                else { switchHeld = false; toggle = !switchSpoiled && Application.isFocused; }
            }
        }
        // The right stick button switches too.
        if (!toggle) toggle = Pad.Press(Pad.RightStick, pad => pad.rightStickButton);
        if (!toggle) return;

        swapped = !swapped;
        // A window other than the app's goes with the switch.
        if (Window.Open != null && !Window.Open.App) Window.Drop();
        // The view is read after any window has been dropped.
        TerminalNode node = Navigator.Current?.Node;
        // Back on the game's screen, the current node's text is shown there, unless an app has it.
        if (!PagesOn && node != null && !InteractiveTerminal.Running())
        {
            Commands.ShowOnly(terminal, node);
            if (terminal.scrollBarVertical != null) terminal.scrollBarVertical.value = 1;
        }
        PlayClick();
        Plugin.Debug("Switched to " + (PagesOn ? "the menus" : "the game's screen"));
    }

    /// <returns>The page to draw now, or null to leave the game's screen showing.</returns>
    /// <param name="app">True while the terminal is running an app of its own.</param>
    private MenuPage ShownPage(View view, bool app, bool foreign)
    {
        // An app is shown in our window when the setting asks for it and a page is up behind it.
        appWindow = app && Settings.AppsInWindow.Value && PagesOn && view != null && view.Page != null;

        // No page while another mod has the input, while an app runs outside our window, with no
        // view, or while the game's screen is chosen.
        MenuPage page = foreign || (app && !appWindow) || view == null || !PagesOn ? null : view.Page;
        // A page that threw stays on the game's text from then on, since failedPage is never
        // cleared.
        if (page != null && page == failedPage) page = null;

        TerminalNode node = terminal.currentNode;
        string shown = (node != null ? node.name : "-") + " -> " + (page != null ? page.Title : "game text")
            + (foreign ? " (another mod has the input)" : "") + (app ? " (application)" : "");
        // Logged only when what is shown changes.
        if (shown != lastShown) { lastShown = shown; Plugin.Debug("Screen: " + shown); }
        return page;
    }

    /// <param name="app">True while the terminal is running an app of its own.</param>
    private void FollowApplication(bool app, TMP_InputField field, TMP_Text text)
    {
        // The app gets a window of its own while it runs in one, and that window goes when the app ends.
        if (appWindow && (Window.Open == null || !Window.Open.App))
        {
            // Closing the window ends the app.
            Window.Show(new Window
            {
                Title = (Navigator.LastApplication ?? "APPLICATION").ToUpperInvariant(),
                App = true,
                Closing = () => InteractiveTerminal.Exit(InteractiveTerminal.Application()),
            });
        }
        else if (!app && Window.Open != null && Window.Open.App) Window.Drop();

        // Inside our window, the app is read from the window's text instead of the game's field.
        if (app && appWindow && menu.WindowText != null)
        {
            apps.Tick(menu.AppScreen(), menu.WindowText);
        }
        else if (app && !appWindow)
        {
            apps.Tick(field.text, text);
            // A new app screen starts at the top, and the wheel hold is set there too.
            if (apps.TakeScreenChange() && terminal.scrollBarVertical != null)
            {
                terminal.scrollBarVertical.value = 1;
                heldScroll = 1;
            }
        }
        else apps.Reset();
    }

    /// <param name="foreign">True while another mod's own input has the screen.</param>
    private void ShowPage(MenuPage page, TMP_Text text, bool foreign)
    {
        // Without a page, the current scale is kept.
        float scale = page != null ? PageScale.For(page) : menu.Scale;
        if (!views.TryGetValue(scale, out MenuView next))
            views[scale] = next = new MenuView(terminal, frame, text, scale);
        if (next != menu)
        {
            // The old view is emptied before another scale takes over.
            menu.Show(null);
            menu = next;
        }

        pageShown = page != null;
        // The game's text is made transparent rather than disabled, so its field keeps working.
        gameText.alpha = pageShown ? 0 : 1;
        // Another mod's text is left where it is.
        KeepTextClear(text, !pageShown && !foreign);
        menu.Show(page);
    }

    /// <param name="app">True while the terminal is running an app of its own.</param>
    /// <param name="foreign">True while another mod's own input has the screen.</param>
    private void ShowButtons(View view, bool app, bool foreign, TMP_Text text)
    {
        string continueTo = foreign || app || view == null ? null : view.ButtonLabel;
        bool direct = continueTo != null && view.ContinueTo != null;
        // Without a node of its own to go to, the button is left out when the text fills
        // the screen down to it.
        if (continueTo != null && !direct)
        {
            // Five font sizes are kept free at the bottom: a 500-high frame with 20-size text
            // leaves 400.
            float room = frame.rect.height - text.fontSize * 5;
            if (text.preferredHeight > room) continueTo = null;
        }
        // An app always gets Back and Menu. Otherwise they depend on another mod not holding the
        // input.
        buttons.Show(app || !foreign && Navigator.CanGoBack,
            app || !foreign && view != null && !view.IsHome && !direct, continueTo,
            pageShown, text.color);
    }

    private void ApplicationWheel(bool app, HotSpot hit, Mouse mouse)
    {
        object application = app ? InteractiveTerminal.Application() : null;
        // An app with more than one screen is scrolled there, whatever box the pointer is over.
        bool working = app && (hit?.Scroll != null
            || InteractiveTerminal.HasPages(application) || appWindow);
        if (working)
        {
            float wheel = mouse.scroll.ReadValue().y;
            // Apps take at most one wheel step per 0.15 seconds, slower than the pages' 0.05.
            if (Mathf.Abs(wheel) > 0.01f && Time.unscaledTime - lastScrolled > 0.15f)
            {
                lastScrolled = Time.unscaledTime;
                if (hit?.Scroll != null) hit.Scroll(wheel > 0);
                // Otherwise the app turns its own pages.
                else if (InteractiveTerminal.Page(application, wheel < 0)) heldScroll = 1;
                // With no pages of its own, the app's text scrolls in the window.
                else if (appWindow) menu.Scroll(wheel > 0 ? -1 : 1);
            }
            Scrollbar paging = terminal.scrollBarVertical;
            if (paging != null)
            {
                // The game scrolls its bar with the wheel too, so the bar is held where it
                // was while the wheel is ours.
                if (!wheelWasOurs) heldScroll = paging.value;
                else if (paging.value != heldScroll) paging.value = heldScroll;
            }
        }
        // The wheel counts as taken while a page or an app uses it.
        wheelWasOurs = working;
        // Read by other patches on the next frame, so it describes this frame's wheel.
        WheelTaken = pageShown || working;
    }

    private void Clicks(Mouse mouse, HotSpot hit, bool enter, bool foreign, TMP_InputField field)
    {
        // Enter and the controller's south button count as a left click, but only a real mouse
        // press starts a drag.
        bool left = mouse.leftButton.wasPressedThisFrame || enter || Pad.Press(Pad.South, pad => pad.buttonSouth);
        bool right = mouse.rightButton.wasPressedThisFrame || Pad.Press(Pad.West, pad => pad.buttonWest);

        if (left || right)
        {
            // Decremented below in the same frame, so the field is focused again on the next
            // frame.
            refocusIn = 2;
            // Pressing on something that drags holds it until the button comes up.
            if (hit != null && left && hit.Drag != null && mouse.leftButton.wasPressedThisFrame)
            {
                dragging = hit;
                dragging.Holding?.Invoke(true);
            }
            else if (hit != null && left) Click(hit, false);
            else if (hit != null && hit.AltClick != null) Click(hit, true);
        }
        else if (!foreign && Pad.Press(Pad.East, pad => pad.buttonEast) && buttons.Back.Space.gameObject.activeSelf)
        {
            // East acts as Back, but only while the Back button is showing.
            refocusIn = 2;
            Click(buttons.Back, false);
        }
        else if (!foreign && Pad.Press(Pad.Select, pad => pad.selectButton) && buttons.Menu.Space.gameObject.activeSelf)
        {
            refocusIn = 2;
            Click(buttons.Menu, false);
        }

        // Clicking the box blurs the field, which hides the prompt and takes the
        // typed keys away from the typing path.
        if (refocusIn > 0 && --refocusIn == 0 && field.interactable && !field.isFocused)
        {
            field.ActivateInputField();
            field.Select();
        }
    }

    private void KeepTextClear(TMP_Text text, bool clear)
    {
        // Read once, reading our own padding again would grow it without end.
        if (float.IsNaN(textTop)) textTop = text.margin.y;
        // While the game's text shows, its top is kept clear of the buttons.
        float top = clear ? Mathf.Max(textTop, text.fontSize * 1.9f) : textTop;
        // Only written when it changes.
        if (text.margin.y != top)
        {
            Vector4 margin = text.margin;
            text.margin = new Vector4(margin.x, top, margin.z, margin.w);
        }
    }

    private void MoveCursor(Mouse mouse)
    {
        Vector2 movement = mouse.delta.ReadValue();
        // Without movement, the hide timer keeps running.
        if (movement.sqrMagnitude <= 0) return;
        lastMoved = Time.unscaledTime;
        Pad.MouseMoved();

        Rect area = frame.rect;
        // At speed 1, half the screen's width of mouse travel crosses the frame: an 800-wide frame
        // on a 1920 screen gives about 0.83 per pixel.
        float toPoints = area.width / (Screen.width * 0.5f) * Settings.CursorSpeed.Value;
        Vector2 moved = (Vector2)cursor.localPosition + movement * toPoints;
        // The pointer never leaves the frame.
        moved.x = Mathf.Clamp(moved.x, area.xMin, area.xMax);
        moved.y = Mathf.Clamp(moved.y, area.yMin, area.yMax);
        cursor.localPosition = moved;
    }

    /// <summary>
    /// Lets the controller and the arrow keys move the pointer from one entry to the next,
    /// repeating while held.
    /// </summary>
    private bool Steer(Keyboard keys, bool app)
    {
        float now = Time.unscaledTime;
        Vector2 stick = Vector2.zero;

        if (Gamepad.all.Count > 0)
        {
            stick = Pad.Stick(p => p.leftStick);

            // The shoulder buttons switch tabs and the triggers jump a page.
            if (pageShown && !app)
            {
                int aside = Pad.Press(Pad.LeftShoulder, pad => pad.leftShoulder) ? -1
                    : Pad.Press(Pad.RightShoulder, pad => pad.rightShoulder) ? 1 : 0;
                if (aside != 0 && menu.SwitchTab(aside > 0)) PlayClick();

                int jump = Pad.Press(Pad.LeftTrigger, pad => pad.leftTrigger) ? -1
                    : Pad.Press(Pad.RightTrigger, pad => pad.rightTrigger) ? 1 : 0;
                // Jumps a screenful less one row, and at least one row: 10 visible rows move 9.
                if (jump != 0) menu.Scroll(jump * Mathf.Max(1, menu.VisibleRows - 1));
            }

            float scroll = Pad.Stick(p => p.rightStick).y;
            // Below 0.3 the right stick is ignored.
            if (Mathf.Abs(scroll) > 0.3f)
            {
                // The right stick scrolls the list a row at a time.
                if (pageShown && (!app || appWindow) && now - lastScrolled > 0.07f)
                {
                    lastScrolled = now;
                    menu.Scroll(scroll > 0 ? -1 : 1);
                }
                else if ((!pageShown || app) && terminal.scrollBarVertical != null)
                {
                    // On the game's screen it scrolls about twenty-five lines a second.
                    Scrollbar paging = terminal.scrollBarVertical;
                    float line = LineStep();
                    // Clamped to the bar's 0..1. With LineStep 0.05 at full tilt that is 1.25 a
                    // second, and with no line step 1.2 a second.
                    paging.value = Mathf.Clamp01(paging.value + scroll
                        * (line > 0 ? line * 25 : 1.2f) * Time.unscaledDeltaTime);
                    heldScroll = paging.value;
                }
            }
        }

        Vector2 direction = Vector2.zero;
        // A squared length over 0.3, about 0.55 of full tilt. The stronger axis wins, and a tie
        // goes vertical.
        if (stick.sqrMagnitude > 0.3f)
            direction = Mathf.Abs(stick.y) >= Mathf.Abs(stick.x)
                ? (stick.y > 0 ? Vector2.up : Vector2.down) : (stick.x > 0 ? Vector2.right : Vector2.left);
        else if (Pad.Held(pad => pad.dpad.up) || (!app && keys != null && keys.upArrowKey.isPressed)) direction = Vector2.up;
        else if (Pad.Held(pad => pad.dpad.down) || (!app && keys != null && keys.downArrowKey.isPressed)) direction = Vector2.down;
        else if (Pad.Held(pad => pad.dpad.left) || (!app && keys != null && keys.pageUpKey.isPressed)) direction = Vector2.left;
        else if (Pad.Held(pad => pad.dpad.right) || (!app && keys != null && keys.pageDownKey.isPressed)) direction = Vector2.right;

        // Letting go resets, so the next press steps at once.
        if (direction == Vector2.zero) { heldStep = direction; return false; }
        if (direction != heldStep)
        {
            heldStep = direction;
            // The first repeat waits 0.4 seconds.
            stepAt = now + 0.4f;
            Step(direction, app);
        }
        else if (now >= stepAt)
        {
            // Held, it repeats, slower for apps and for sideways steps.
            stepAt = now + (app || direction.x != 0 ? 0.25f : 0.09f);
            Step(direction, app);
        }
        // Steering counts as movement, so the pointer stays visible while it is used.
        lastMoved = now;
        return true;
    }

    /// <param name="app">True while the terminal is running an app of its own.</param>
    private void Step(Vector2 direction, bool app)
    {
        // An app takes sideways steps as page turns.
        if (app && direction.x != 0)
        {
            object application = InteractiveTerminal.Application();
            // A scrollable box under the pointer takes the step first.
            HotSpot spot = apps.SpotAt(cursor.position);
            // A scrollable box under the pointer takes the step before the app's pages do.
            if (spot?.Scroll != null) { spot.Scroll(direction.x > 0); return; }
            if (InteractiveTerminal.HasPages(application)) InteractiveTerminal.Page(application, direction.x > 0);
            return;
        }

        // Targets are gathered fresh before the zone under the pointer is read.
        Collect(app);
        Vector2 at = cursor.localPosition;
        bool pages = pageShown && !app;
        Zone? lane = steering.ZoneAt(at);
        bool down = direction.y < 0;
        // Up and down scroll our own list first while it has more that way.
        if (pages && direction.y != 0 && lane == Zone.List && menu.ScrollFrom(cursor.position, down)) return;
        // Targets within 0.6 of a font size across count as being on the same line.
        int step = steering.Step(at, direction, terminal.screenText.textComponent.fontSize * 0.6f);
        // With nothing further that way, the tab row scrolls.
        if (step < 0 && pages && lane == Zone.Tabs && direction.y != 0)
            if (menu.ScrollTabs(cursor.position, down ? 1 : -1)) return;
        if (step >= 0)
        {
            // In the app's window, the list scrolls until the target is in view.
            Vector2 point = steering.Targets[step].Point;
            // At most 60 scroll steps, stopping early when the list cannot scroll further.
            if (app && appWindow)
                for (int reel = 0; reel < 60 && !menu.InWindowView(frame.TransformPoint(point)); reel++)
                {
                    // The targets move with the list, so they are gathered again.
                    if (!menu.Scroll(point.y < at.y ? 1 : -1)) break;
                    Collect(app);
                    // Scrolling can shrink the list so that the chosen index no longer exists.
                    if (step >= steering.Targets.Count) return;
                    point = steering.Targets[step].Point;
                }
            cursor.localPosition = point;
            // Remembered so that coming back to this zone returns here.
            steering.Remember(step);
            return;
        }

        // Nothing left that way: the list scrolls a row, or a sideways step jumps to the other column.
        if (pageShown && direction.y != 0 && (!pages || lane == Zone.List || lane == Zone.Window))
        { menu.Scroll(direction.y < 0 ? 1 : -1); return; }
        // Jump reports where the other column's entry is. Without one, the pointer stays.
        if (pages && lane == Zone.List
            && menu.Jump(cursor.position, direction.x > 0, frame, out Vector2 jumped))
            cursor.localPosition = jumped;
    }

    /// <summary>Gathers the targets the controller and the arrow keys can step to.</summary>
    /// <param name="app">True while the terminal is running an app of its own.</param>
    private void Collect(bool app)
    {
        // The top buttons are gathered first, then the app's entries or the page's.
        steering.Clear();
        buttons.Targets(frame, steering);
        if (app) apps.Targets(frame, steering);
        else if (pageShown) menu.Targets(frame, steering);
    }

    /// <summary>Puts the cursor on the closest thing on the screen, or says so.</summary>
    /// <param name="app">True while the terminal is running an app of its own.</param>
    private bool SnapToNearest(bool app)
    {
        Collect(app);
        // Snapping skips the header zone.
        int pick = steering.Nearest(cursor.localPosition, true);
        if (pick < 0) return false;
        cursor.localPosition = steering.Targets[pick].Point;
        return true;
    }

    /// <summary>Which entry of a running app the point is on, if any.</summary>
    private HotSpot AppSpot(Vector3 world)
    {
        // With the app in our window, the window's own rows come first, and the app is
        // only reached through the window's view.
        if (!appWindow) return apps.SpotAt(world);
        // The window's own rows come first. The app is only reached inside the window's view.
        HotSpot spot = menu.SpotAt(world);
        if (spot != null) return spot;
        return menu.InWindowView(world) ? apps.SpotAt(world) : null;
    }

    private HotSpot SpotUnderCursor()
    {
        // The top buttons lie over everything else.
        HotSpot spot = buttons.At(cursor.position);
        if (spot == null) spot = pageShown ? menu.SpotAt(cursor.position) : GameBarAt(cursor.position);
        return spot;
    }

    /// <summary>
    /// The game's scroll bar as a box to drag, while the game's screen is up and has
    /// something to scroll.
    /// </summary>
    private HotSpot GameBarAt(Vector3 world)
    {
        Scrollbar bar = terminal.scrollBarVertical;
        RectTransform track = bar != null ? (RectTransform)bar.transform : null;
        RectTransform handle = bar != null ? bar.handleRect : null;
        if (track == null || handle == null || !track.gameObject.activeInHierarchy) return null;
        // With nothing to scroll, the game's bar is not offered for dragging.
        if (LineStep() <= 0) return null;
        // Made on first use. Dragging down lowers the bar's value, since along runs opposite to
        // it.
        gameBarGrip ??= new Grip(track, handle, terminal.screenText.textComponent.fontSize * 0.6f,
            along => { bar.value = 1 - along; heldScroll = bar.value; });
        return gameBarGrip.At(world);
    }

    private Grip gameBarGrip;

    private void PlayClick()
    {
        AudioClip[] keys = terminal.keyboardClips;
        if (terminal.terminalAudio != null && keys != null && keys.Length > 0)
            terminal.terminalAudio.PlayOneShot(keys[UnityEngine.Random.Range(0, keys.Length)]);
    }

    private void Click(HotSpot spot, bool alternate)
    {
        PlayClick();
        // Only called with alternate when AltClick is set, as Clicks ensures.
        if (alternate) spot.AltClick();
        else spot.Click?.Invoke();
    }

    private void ShowHover(HotSpot spot, Color color)
    {
        if (spot == null) { Ui.SetActive(hover, false); return; }
        Vector3 min = frame.InverseTransformPoint(spot.Space.TransformPoint(spot.Area.min));
        Vector3 max = frame.InverseTransformPoint(spot.Space.TransformPoint(spot.Area.max));
        Ui.Place(hover, Rect.MinMaxRect(min.x, min.y, max.x, max.y));
        hoverImage.color = new Color(color.r, color.g, color.b, 0.16f);
        Ui.TintOutline(hoverFrame, color);
        Ui.SetActive(hover, true);
    }

    private void Build(TMP_InputField field, TMP_Text text)
    {
        // Built only once, on the first frame of use.
        if (cursor != null) return;

        ScrollRect scroll = field.GetComponentInParent<ScrollRect>(true);
        // The viewport is preferred, then the scroll view itself, and without one the field's
        // parent.
        frame = scroll != null ? (scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform)
            : (RectTransform)field.transform.parent;

        gameText = field.GetComponent<CanvasGroup>();
        // Added when missing, so the game's text can be hidden by alpha.
        if (gameText == null) gameText = field.gameObject.AddComponent<CanvasGroup>();

        // The setting is held to 0.6..1 for the first view.
        menu = new MenuView(terminal, frame, text, Mathf.Clamp(Settings.TextScale.Value, 0.6f, 1f));
        views[menu.Scale] = menu;
        tweaks = new ScreenTweaks(terminal, frame);
        FitCredits();

        buttons = new TopButtons(frame, text);
        buttons.Menu.Click = () =>
        {
            // A running app is ended first, and the menu follows once it has gone.
            if (InteractiveTerminal.Running()) { Navigator.LeaveToMenu = true; InteractiveTerminal.Exit(InteractiveTerminal.Application()); }
            else Navigator.Home(terminal);
        };
        buttons.Back.Click = () =>
        {
            // An open window closes first.
            if (menu.CloseWindow()) return;
            if (!InteractiveTerminal.Running()) Navigator.Back(terminal);
            // An app gets its own way back first, and is only ended when it has none.
            else if (!InteractiveTerminal.RunExitHandlers() && !InteractiveTerminal.PressExitKey())
                InteractiveTerminal.Exit(InteractiveTerminal.Application());
        };
        buttons.Smaller.Click = () => PageScale.Change(Navigator.Current?.Page, -0.05f);
        buttons.Bigger.Click = () => PageScale.Change(Navigator.Current?.Page, 0.05f);
        buttons.Continue.Click = () => Navigator.Continue(terminal);

        // The highlight behind the entry under the pointer.
        float line = text.fontSize;
        hoverImage = Ui.NewBox("ClickableTerminalHover", frame);
        hover = hoverImage.rectTransform;
        // The outline is at least 1 thick.
        hoverFrame = Ui.NewOutline("Frame", hover, Mathf.Max(1, line * 0.12f));
        hover.gameObject.SetActive(false);

        // The pointer, a child of the frame on the frame's layer.
        GameObject pointer = new("ClickableTerminalCursor",
            typeof(RectTransform), typeof(RawImage));
        // On the frame's layer, so it is drawn wherever the frame is.
        pointer.layer = frame.gameObject.layer;
        cursor = (RectTransform)pointer.transform;
        cursor.SetParent(frame, false);
        cursor.anchorMin = cursor.anchorMax = new Vector2(0.5f, 0.5f);
        // A top-left pivot puts the arrow's tip at its local position.
        cursor.pivot = new Vector2(0, 1);
        Texture2D arrow = CursorArt.Arrow();
        float width = line * 0.8f;
        // Keeps the art's proportions: 20-size text gives an arrow 16 wide.
        cursor.sizeDelta = new Vector2(width, width * arrow.height / arrow.width);
        cursorImage = pointer.GetComponent<RawImage>();
        cursorImage.texture = arrow;
        // The pointer never takes the UI's raycasts.
        cursorImage.raycastTarget = false;
    }

    /// <summary>
    /// Keeps the readout at the top right on one line, shrinking it when it runs out of room,
    /// and ends it short of the credits box's right edge.
    /// </summary>
    private void FitCredits()
    {
        TextMeshProUGUI readout = terminal.topRightText;
        if (readout == null) return;
        // What doesn't fit is shrunk rather than wrapped across two lines.
        readout.enableWordWrapping = false;
        // It keeps its size while it fits, and goes down to 40% of it when it doesn't.
        readout.fontSizeMax = readout.fontSize;
        readout.fontSizeMin = readout.fontSize * 0.4f;
        readout.enableAutoSizing = true;

        RectTransform box = Ui.CreditsBox(readout);
        if (box == null) return;

        Vector3[] corners = new Vector3[4];
        box.GetWorldCorners(corners);
        // The credits box's right edge, in the readout's space.
        float end = readout.rectTransform.InverseTransformPoint(corners[2]).x;
        // How far the readout runs past that edge, plus 0.3 of a font size: xMax 200, edge 150 and
        // size 20 give 56.
        float given = readout.rectTransform.rect.xMax - end + readout.fontSize * 0.3f;
        if (given > 0)
        {
            Vector4 margin = readout.margin;
            // An existing wider right margin is kept.
            readout.margin = new Vector4(margin.x, margin.y, Mathf.Max(margin.z, given), margin.w);
        }
    }

}
