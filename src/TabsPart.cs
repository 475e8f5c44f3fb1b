/*
 * Lays out a scrolling column of sidebar tabs beside a menu page, with a thin rule that doubles as
 * its scroll track. Measure has to run first for each page, since it sets Shown and Width, which
 * Layout and the body's room both depend on. Layout draws the slice of entries starting at first
 * from pooled buttons and remembers the page's list and area, so the wheel and the grip can lay
 * the column out again on their own.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace ClickableTerminal;

/// <summary>
/// Sidebar navigation for pages that carry one, shown when there is room
/// for it beside the page body.
/// </summary>
internal class TabsPart {
    private readonly MenuView view;
    private readonly Kit kit;
    private readonly RectTransform root;
    private readonly Buttons tabs;

    private readonly Image rule;
    private readonly Image thumb;

    private readonly Grip grip;
    internal float Font => kit.Head * 0.55f;
    internal bool Shown { get; private set; }
    internal float Width { get; private set; }

    /// <summary>
    /// Entries and area from the last Layout, the index of the top shown entry, and how many rows
    /// fit; scrolling changes only first.
    /// </summary>
    private List<MenuEntry> bar = [];
    private Rect area;
    private int first, visible;

    internal TabsPart(MenuView view, Kit kit, RectTransform root) {
        this.view = view;
        this.kit = kit;
        this.root = root;
        tabs = new Buttons(kit, root, "Tab", Font);
        rule = kit.Box("SideRule", root, kit.Faded(0.5f));
        thumb = kit.Box("SideThumb", root, kit.Faded(0.9f));
        // Scales the grip's position over the scrollable range, e.g. 12 entries with 5 visible and
        // along 0.5 give round(3.5) = 4; passing false keeps the active tab from being pulled back
        // into view.
        grip = new Grip(rule.rectTransform, thumb.rectTransform, kit.Size * .4f, along => {
            int was = first;
            first = Mathf.RoundToInt(along * Math.Max(0, bar.Count - visible));
            if (first != was) {
                Layout(view.Page, area, false);
            }
        });
    }

    /// <summary>
    /// Sidebar on or off for this page, and how wide, before its body is
    /// measured, since the body has to leave that much room.
    /// </summary>
    internal void Measure(MenuPage page, float width) {
        Shown = page.Sidebar is { Count: > 0 } && width >= kit.Size * 34;
        Width = 0;
        if (!Shown) {
            return;
        }
        float widest = 0;
        foreach (MenuEntry info in page.Sidebar!) {
            widest = Math.Max(widest, kit.Width(info.Label) * Font / kit.Size);
        }
        // Label widths are measured at kit.Size and scaled to the tab font, then padded and held
        // between 6 and 11 font sizes.
        Width = Mathf.Clamp(widest + Font * 1.6f, Font * 6, Font * 11);
    }

    internal void Layout(MenuPage page, Rect space, bool showOpen = true) {
        bar = Shown ? page.Sidebar! : [];
        area = space;

        float font = Font;
        float height = font * 2, row = height + font * 0.3f;
        // Each row is 2.3 font sizes with a fifth of a kit size of slack, e.g. height 100, Size
        // 10, font 10 give floor(102 / 23) = 4 rows.
        visible = Math.Max(1, Mathf.FloorToInt((space.height + kit.Size * .2f) / row));

        int at = bar.FindIndex(info => info.Active);
        if (showOpen && at >= 0) {
            // An active tab above the shown rows becomes the top row, and one below them becomes
            // the bottom row.
            if (at < first || at >= first + visible) {
                first = at < first ? at : at - visible + 1;
            }
        }
        first = Mathf.Clamp(first, 0, Math.Max(0, bar.Count - visible));

        tabs.Start();
        for (int i = first, end = 0; i < bar.Count && end < visible; i++, end++) {
            MenuEntry info = bar[i];
            Button button = tabs.Next();
            bool icon = info.Picture != null;
            button.Text.text = info.Label;
            button.Text.alignment = TextAlignmentOptions.Left;
            button.Text.margin = new Vector4(icon ? font * 2.4f : font * .7f, 0, 0, 0);
            button.Text.color = info.Dim ? kit.Faded(.5f) : kit.Like.color;
            button.Box.color = info.Active ? kit.Faded(.28f) : Color.clear;
            Ui.TintOutline(button.Frame, info.Active ? kit.Faded(.9f) : Color.clear);
            button.Spot.Click = view.ClickFor(info);
            Ui.SetActive(button.Box, true);
            Kit.Place(button.Rect, space.x, space.y + (i - first) * row, Width, height);

            Ui.SetActive(button.Picture, icon);
            if (icon) {
                button.Picture!.sprite = info.Picture;
                button.Picture.color = kit.Like.color;
                Kit.Place(button.Picture.rectTransform, kit.Size * .4f, kit.Size * .25f, kit.Size * 1.2f, kit.Size * 1.2f);
            }
        }
        tabs.Done();

        Ui.SetActive(rule, Shown);
        bool scroll = Shown && bar.Count > visible;
        Ui.SetActive(thumb, scroll);
        if (!Shown) {
            return;
        }

        float ruleLeft = space.x + Width + kit.Size * .35f;
        Kit.Place(rule.rectTransform, ruleLeft, space.y, kit.Thin, space.height);
        if (scroll) {
            // The thumb's length follows the visible share, at least one kit size, and its travel
            // follows first over the scrollable range; bar.Count exceeds visible here, so the
            // divisor is never zero.
            float size = Math.Max(kit.Size, space.height * visible / bar.Count);
            Kit.Place(thumb.rectTransform, ruleLeft - kit.Thin * 1.5f,
                space.y + (space.height - size) * first / (bar.Count - visible), kit.Thin * 4, size);
        }
    }

    /// <summary>Wheel over the column. True only when something moves, so the rest can still use it.</summary>
    internal bool Scroll(Vector3 world, int by) {
        if (!Shown || bar.Count <= visible) {
            return false;
        }
        Vector3 local = root.InverseTransformPoint(world);
        // Converts to offsets from the root's top-left, with y growing downward like the layout's
        // rows.
        float x = local.x - root.rect.xMin, y = root.rect.yMax - local.y;
        if (x > area.x + Width + kit.Size * .35f || y < area.y) {
            return false;
        }
        int was = first;
        // One row per notch whatever the wheel amount; once past the checks above it returns true
        // even when first is already at an end.
        first = Mathf.Clamp(first + Math.Sign(by), 0, bar.Count - visible);
        if (first != was) {
            Layout(view.Page, area, false);
        }
        return true;
    }

    /// <summary>Open the next entry that carries a click, cycling around.</summary>
    internal bool Switch(MenuPage page, bool next) {
        List<MenuEntry>? items = page?.Sidebar;
        if (items == null || items.Count == 0) {
            return false;
        }
        int at = items.FindIndex(info => info.Active);
        for (int step = 1; step <= items.Count; step++) {
            // Adding twice the count keeps the index non-negative before the modulo, e.g. 5
            // entries, active 0, going back: 0 - 1 + 10 = 9, 9 % 5 = 4. With no active entry the
            // count starts from index 0, and the last step lands on the active entry itself.
            int to = (at < 0 ? 0 : at) + (next ? step : -step) + items.Count * 2;
            Action? click = view.ClickFor(items[to % items.Count]);
            if (click != null) {
                click();
                return true;
            }
        }
        return false;
    }

    internal HotSpot? SpotAt(Vector3 world) {
        return grip.At(world) ?? MenuView.SpotAt(tabs, world);
    }

    internal void Targets(RectTransform frame, Steering steering) {
        MenuView.Targets(frame, tabs, Zone.Tabs, steering);
        if (Shown) {
            // Besides each tab button, the whole column area is registered, so steering can land
            // anywhere in it.
            steering.Area(frame, root, MenuView.ToLocal(root, new Rect(area.x, area.y, Width, area.height)), Zone.Tabs);
        }
    }
}
