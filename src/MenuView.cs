using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

/// <summary>
/// The system's own screen, used whole, and the one thing every page draws through. A page's
/// rows and the side taken to read are where the system put them, each column runs
/// independently, and substituted text the system left a hole for lands in its own hole.
/// </summary>
internal class MenuView
{
    internal MenuPage Page { get; private set; }
    internal float Scale { get; }  // the page's scale, which every size here is made of

    private readonly Terminal terminal;
    private readonly RectTransform root;
    private readonly Kit kit;
    private readonly HeaderPart header;
    private readonly BarPart bar;
    private readonly TabsPart tabs;
    private readonly ListPart list;
    private readonly PanelPart detail, extra;
    private readonly FooterPart footer;
    private readonly WindowPart window;

    private Vector2 laidOutFor;
    private Rect panelsArea;
    private bool panelsShown;
    private float nextRender, nextPanels;

    // Once a camera fails to render here, none is tried again.
    private static bool brokenCamera;

    internal MenuView(Terminal terminal, RectTransform frame, TMP_Text like, float scale)
    {
        this.terminal = terminal;
        Scale = scale;

        GameObject gameObject = new GameObject("ClickableTerminalPage",
            typeof(RectTransform), typeof(Image)) { layer = frame.gameObject.layer };
        root = (RectTransform)gameObject.transform;

        root.SetParent(frame, false);
        Ui.Stretch(root);
        root.SetAsFirstSibling();   // under anything the game already drew this frame

        Image backdrop = gameObject.GetComponent<Image>();
        // The backdrop is clear and takes no raycasts, so it neither shows nor blocks anything
        // under it.
        backdrop.color = Color.clear;
        backdrop.raycastTarget = false;

        kit = new Kit(like, scale, root);
        header = new HeaderPart(kit, terminal, root);
        bar = new BarPart(this, kit, root);
        list = new ListPart(this, kit, root);
        tabs = new TabsPart(this, kit, root);
        detail = new PanelPart(kit, root, "Detail");
        extra = new PanelPart(kit, root, "Extra");
        footer = new FooterPart(kit, root);
        window = new WindowPart(kit, terminal, root);
        // Hidden until Show is given a page.
        Ui.SetActive(root, false);
    }

    internal bool WindowOpen => Page != null && window.Open;
    internal TMP_Text WindowText => WindowOpen ? window.Text : null;
    internal int VisibleRows => list.Visible;

    /// <summary>Draws the given page, or nothing at all.</summary>
    internal void Show(MenuPage shown)
    {
        // A null page hides the view and gives the header's game credits back.
        if (shown == null)
        {
            Ui.SetActive(root, false);
            header.ShowGameCredits(true);
            Page = null;
            return;
        }

        Ui.SetActive(root, true);
        header.ShowGameCredits(false);

        // The same page object again is only made visible again. The early return comes after
        // SetActive, so a hidden view still reappears.
        if (ReferenceEquals(shown, Page)) return;

        // A fresh page - our first, or another page entirely - starts at its top.
        if (Page == null || Page.Title != shown.Title || Tab(Page) != Tab(shown))
        {
            // A rebuilt page with the same title and the same lit tab skips this, so it keeps its
            // scroll, focus and open window.
            list.Reset();
            Focused = null;
            Window.Drop();
        }

        Page = shown;
        Layout();
    }

    /// <summary>The lit entry in the page's sidebar - how the system's tabs are told apart.</summary>
    private static string Tab(MenuPage page) =>
        page.Sidebar?.FirstOrDefault(entry => entry.Active)?.Label;

    private void Layout()
    {
        float width = root.rect.width;
        float height = root.rect.height;
        float size = kit.Size;
        // Tick lays the page out again only when the root's size differs from this.
        laidOutFor = root.rect.size;

        header.Layout(Page, width);

        tabs.Measure(Page, width);
        panelsShown = Page.DetailFor != null || Page.Extra != null;

        // The bar sits under the header and returns where the body begins.
        float bodyTop = bar.Layout(Page, new Rect(0, header.Bottom, width, 0), tabs.Shown, panelsShown);
        // The body has a margin on each side and ends above the footer.
        Rect body = new Rect(kit.Margin, bodyTop, width - kit.Margin * 2, height - bodyTop - footer.Height);

        if (tabs.Shown)
        {
            tabs.Layout(Page, Cut.Left(ref body, tabs.Width), true);
            Cut.Left(ref body, size * 0.8f);   // the gutter the OS leaves between its columns
        }
        else tabs.Layout(Page, new Rect(body.x, body.y, 0, body.height), true);
        // The panels take 10.4 sizes off the right and LayoutPanels uses 10 of them, leaving a gap
        // to the rows. With size 20, 208 is cut: a 200-wide panel and an 8 gap.
        panelsArea = panelsShown ? Cut.Right(ref body, size * 10.4f) : default;
        // The bar's shift pushes the panels down and shortens them by the same amount.
        if (panelsShown && bar.PanelShift > 0f)
            panelsArea = new Rect(panelsArea.x, panelsArea.y + bar.PanelShift,
                panelsArea.width, panelsArea.height - bar.PanelShift);

        list.Layout(Page, body);
        LayoutPanels();
        list.FillRows();

        footer.SetHint(Page.Hint);
        window.Draw(WindowArea());
    }

    /// <summary>
    /// The detail and the extra panel: one panel, or two stacked beside the rows - what the
    /// page said rides the detail panel, what the game tells us rides the extra.
    /// </summary>
    private void LayoutPanels()
    {
        if (!panelsShown)
        {
            detail.Hide();
            extra.Hide();
            return;
        }

        float size = kit.Size;
        // Right-aligned in the cut area, ten sizes wide, and 0.3 size short of its bottom.
        Rect panels = new Rect(panelsArea.xMax - size * 10f, panelsArea.y, size * 10f, panelsArea.height - size * 0.3f);

        // The extra takes only what its own words need; whatever is left over is the detail's.
        bool both = Page.DetailFor != null && Page.Extra != null;
        float detailHeight = panels.height;
        if (both)
        {
            Detail drawn = null;
            // An Extra that throws is measured as if it had nothing to show.
            try { drawn = Page.Extra(); } catch (Exception) { }
            float needed = extra.Needed(drawn, panels.width);
            // With height 400 and size 20, the extra gets between 80 and 220. If it needs 50, it
            // gets 80 and the detail gets 400 - 8 - 80 = 312.
            detailHeight = panels.height - size * 0.4f
                     - Mathf.Clamp(needed, panels.height * 0.2f, panels.height * 0.55f);
        }

        if (Page.DetailFor != null) detail.Place(new Rect(panels.x, panels.y, panels.width, detailHeight));
        else detail.Hide();

        if (Page.Extra != null)
        {
            // Below the detail with a 0.4-size gap. Alone, the extra takes the whole height.
            float y = Page.DetailFor != null ? panels.y + detailHeight + size * 0.4f : panels.y;
            extra.Place(new Rect(panels.x, y, panels.width, panels.height - (y - panels.y)));
        }
        else extra.Hide();

        // From here on, panelsArea is the panels' own rectangle, which Targets hands to the
        // steering as the panel zone.
        panelsArea = panels;
        DrawPanels();
    }

    /// <summary>Both panels' words - again on the hand's beat, where something they show can change.</summary>
    internal void DrawPanels()
    {
        if (Page == null || !panelsShown) return;
        if (Page.DetailFor != null)
        {
            MenuEntry entry = Focused;
            // The focus is captured now. With nothing focused, DetailFor is not called and the
            // panel is drawn empty.
            detail.Draw(() => entry == null ? null : Page.DetailFor(entry));
        }
        if (Page.Extra != null) extra.Draw(Page.Extra);
    }

    /// <summary>
    /// Full width, from three header heights down to 2.6 sizes above the bottom.
    /// </summary>
    private Rect WindowArea() => new Rect(0, kit.Head * 3f, root.rect.width, root.rect.height - kit.Head * 3f - kit.Size * 2.6f);

    /// <summary>On the hand's beat: the parts' own ticks, a page's camera, and live panels.</summary>
    internal void Tick()
    {
        if (Page == null) return;
        // A changed screen size forces a full layout before anything ticks.
        if (root.rect.size != laidOutFor) Layout();
        window.Tick(WindowArea());
        header.Tick();
        footer.Tick();
        list.Tick();

        // A page's camera that is not rendering on its own is drawn here instead - at the
        // rate the player watches the screen.
        Camera shown = Page.Camera;
        // Only a camera that is not active and enabled itself is rendered here. Unscaled time
        // keeps it going when the game's time scale is changed.
        if (shown != null && !shown.isActiveAndEnabled
            && Time.unscaledTime >= nextRender && !brokenCamera) try
        {
            // At most 15 renders per second.
            nextRender = Time.unscaledTime + 1f / 15f;
            shown.Render();
        }
        catch (Exception error)
        {
            Plugin.WarnOnce($"The monitor's camera could not be drawn for the terminal: {error.Message}");
            // Static, so after one failure no view renders a camera again for the rest of the
            // process.
            brokenCamera = true;
        }

        // Pages whose panels show something that changes re-read them on a beat too.
        if (Page.LivePanels && Time.unscaledTime >= nextPanels)
        {
            // Live panels are re-read every half second.
            nextPanels = Time.unscaledTime + 0.5f;
            DrawPanels();
        }
    }

    internal void SetTyped(string text) => footer.SetTyped(text);

    internal void Where(string text) => footer.SetWhere(text);

    /// <summary>
    /// An open window takes the scroll; otherwise the list does.
    /// </summary>
    internal bool Scroll(int by) => Page != null
        && (window.Open ? window.Scroll(by) : list.Scroll(by));

    internal bool ScrollFrom(Vector3 world, bool down) => Page != null
        && (window.Open ? window.ScrollFrom(down) : list.ScrollFrom(world, down));

    internal bool ScrollTabs(Vector3 world, int by) => Page != null && !window.Open && tabs.Scroll(world, by);

    internal bool Jump(Vector3 world, bool forward, RectTransform frame, out Vector2 stand)
    {
        stand = default;
        return Page != null && !window.Open && list.Jump(world, forward, frame, out stand);
    }

    internal bool SwitchTab(bool next) => Page != null && !window.Open && tabs.Switch(Page, next);

    internal bool CloseWindow()
    {
        // An app window is not closed this way, and false says nothing was closed.
        if (!WindowOpen || window.IsApp) return false;
        Window.Close();
        return true;
    }

    internal bool InWindowView(Vector3 world)
    {
        return WindowOpen && window.InView(world);
    }

    /// <summary>The open window's screen text.</summary>
    internal string AppScreen() => window.Screen();

    internal MenuEntry Focused;

    /// <summary>Remembers which entry is hovered and redraws the both panels for it.</summary>
    internal void Focus(HotSpot spot)
    {
        // Hovering does not move the focus on pages that select rows, while a window is open, or
        // without a detail panel.
        if (Page == null || spot == null || Page.DetailFor == null || !panelsShown || Page.SelectRows || window.Open) return;
        MenuEntry entry = list.EntryOf(spot);
        // Hovering the same entry again does not redraw.
        if (entry != null && entry != Focused)
        {
            Focused = entry;
            DrawPanels();
        }
    }

    /// <summary>Makes the given entry the focused one - for selection that isn't a hover.</summary>
    internal void Select(MenuEntry entry)
    {
        // Unlike Focus, this works on any page and accepts null.
        Focused = entry;
        list.FillRows();
        DrawPanels();
    }

    /// <summary>Whatever in the page is under a world point, if it is a button.</summary>
    internal HotSpot SpotAt(Vector3 world)
    {
        if (Page == null) return null;

        if (window.Open) return window.SpotAt(world);

        // Earlier parts win where they overlap: bar, tabs, panels, then rows.
        return bar.SpotAt(world) ?? tabs.SpotAt(world) ?? detail.SpotAt(world) ?? extra.SpotAt(world) ?? list.SpotAt(world);
    }

    // ---------------------------------------------------------------------------

    /// <summary>
    /// Everything steerable in the page at once, so the mode can step to whichever direction
    /// is under the player's hand rather than walk the rows one by one. The panels also map
    /// to one steering zone of their own.
    /// </summary>
    internal void Targets(RectTransform frame, Steering steering)
    {
        if (Page == null) return;

        if (window.Open)
        {
            window.Targets(frame, steering);
            return;
        }

        bar.Targets(frame, root, steering);
        tabs.Targets(frame, steering);

        detail.Targets(frame, root, steering);
        extra.Targets(frame, root, steering);
        if (panelsShown) steering.Area(frame, root, ToLocal(root, panelsArea), Zone.Panel);

        list.Targets(frame, steering);
    }

    /// <summary>The action a tap on an entry does, the way the arrow's click takes it.</summary>
    internal Action ClickFor(MenuEntry entry)
    {
        // A header needs its own Click to be clickable. An entry with no action at all gives null.
        if ((entry.IsHeader && entry.Click == null)
            || (entry.Command == null && entry.Prefill == null && entry.Open == null && entry.Click == null)) return null;

        // Precedence is Click, then Open, then Prefill, then Command.
        if (entry.Click != null) return entry.Click;
        if (entry.Open != null) return () => Navigator.Open(entry.Open);
        if (entry.Prefill != null) return () => Commands.Type(terminal, entry.Prefill);
        return () => Commands.Submit(terminal, entry.Command);
    }

    /// <summary>An area drawn from the root's own top-left, in the root's own space.</summary>
    internal static Rect ToLocal(RectTransform root, Rect area)
    {
        Rect bounds = root.rect;
        // The area is measured downward from the top-left, and the root's rect grows upward, so y
        // is flipped. With root xMin -100 and yMax 50, area x 10..30, y 5..15 becomes x -90..-70,
        // y 35..45.
        return Rect.MinMaxRect(bounds.xMin + area.xMin, bounds.yMax - area.yMax,
            bounds.xMin + area.xMax, bounds.yMax - area.yMin);
    }

    // ---------------------------------------------------------------------------

    /// <summary>Whether a point in a drawn rectangle's frame is on that rectangle.</summary>
    internal static bool Under(RectTransform rect, Vector3 world) =>
        rect.gameObject.activeInHierarchy && rect.rect.Contains(rect.InverseTransformPoint(world));

    /// <summary>One of its own spots, pointed at the shape it is drawn as this frame.</summary>
    internal static HotSpot At(HotSpot spot, RectTransform rect)
    {
        // The spot itself is changed and returned, not a copy.
        spot.Space = rect;
        spot.Area = rect.rect;
        return spot;
    }

    /// <summary>Whatever button of the pool is under a world point, if any.</summary>
    internal static HotSpot SpotAt(Buttons buttons, Vector3 world)
    {
        // Only the first Used buttons of the pool are live, and those without a Click are passed
        // over.
        for (int i = 0; i < buttons.Used; i++)
        {
            Button button = buttons.All[i];
            if (button.Spot.Click != null && Under(button.Rect, world)) return At(button.Spot, button.Rect);
        }
        return null;
    }

    /// <summary>Every one of a pool's buttons the way the steering hands targets to the rest.</summary>
    internal static void Targets(RectTransform frame, Buttons buttons, Zone zone, Steering steering)
    {
        for (int i = 0; i < buttons.Used; i++)
        {
            Button button = buttons.All[i];
            // A button must also be shown to become a target.
            if (button.Spot.Click != null && button.Shown) steering.Add(frame, button.Rect, zone, 0.5f);
        }
    }
}
