using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

/// One side panel of the terminal: its own background, state, buttons, and text.
internal class PanelPart
{
    /// <summary>
    /// Facts past the eighth are neither measured nor drawn, since the labels and values are made
    /// once, up front.
    /// </summary>
    private const int MaxFacts = 8;

    private readonly Kit kit;
    private readonly Image box, picture;
    private readonly RawImage texture;
    private readonly TextMeshProUGUI missing, title, text;
    private readonly Image rule;
    private readonly Buttons buttons;
    // Buttons in named groups, each group on its own lines.
    private readonly Buttons groupButtons;
    private readonly List<TextMeshProUGUI> headings = new();
    private readonly TextMeshProUGUI[] factLabels = new TextMeshProUGUI[MaxFacts];
    private readonly TextMeshProUGUI[] factValues = new TextMeshProUGUI[MaxFacts];
    private readonly TextMeshProUGUI foot;
    private string drawn;

    internal bool Shown => box.gameObject.activeSelf;

    internal PanelPart(Kit kit, RectTransform root, string name)
    {
        this.kit = kit;
        var size = kit.Size;
        box = kit.FramedBox(name, root, 0.04f, 0.85f);
        var bounds = box.rectTransform;

        picture = kit.Picture(bounds);
        texture = kit.Icon(bounds);
        // The missing text is a child of the icon and stretched over it, so it shows only while
        // the icon is active.
        missing = kit.Text("Missing", texture.rectTransform, size * 0.8f);
        missing.alignment = TextAlignmentOptions.Center;
        missing.color = kit.Faded(0.5f);
        Ui.Stretch(missing.rectTransform);

        title = kit.Text("Title", bounds, size * 1.15f);
        title.enableAutoSizing = true;
        title.fontSizeMax = size * 1.15f;
        title.fontSizeMin = size * 0.6f;
        text = kit.Text("Text", bounds, size * 0.8f);
        text.enableWordWrapping = true;
        text.overflowMode = TextOverflowModes.Ellipsis;
        text.color = kit.Faded(0.85f);
        rule = kit.Box("Rule", bounds, kit.Faded(0.6f));

        for (var i = 0; i < MaxFacts; i++)
        {
            factLabels[i] = kit.Text("Label", bounds, size * 0.75f);
            factLabels[i].color = kit.Faded(0.7f);
            factValues[i] = kit.Text("Value", bounds, size * 0.95f);
            factValues[i].alignment = TextAlignmentOptions.Right;
            factValues[i].overflowMode = TextOverflowModes.Ellipsis;
        }

        buttons = new Buttons(kit, bounds, "Button", size * 0.9f);
        groupButtons = new Buttons(kit, bounds, "Button", size * 0.9f);
        foot = kit.Text("Foot", bounds, size * 0.7f);
        foot.color = kit.Faded(0.7f);

        // Hidden until Place gives it an area.
        Ui.SetActive(box, false);
    }

    internal void Place(Rect area)
    {
        Ui.SetActive(box, true);
        Kit.Place(box.rectTransform, area);
        // Forced to redraw: the area may have changed size.
        drawn = null;
    }

    /// <summary>
    /// Everything that changes how a panel looks: the words, the buttons' labels and
    /// states, the picture being shown, and which group each sits in.
    /// A button's action does not belong here - those are re-read on every draw.
    /// </summary>
    private static string Fingerprint(Detail shown)
    {
        if (shown == null)
            return "";
        var sb = new System.Text.StringBuilder();
        sb.Append(shown.Title).Append('|').Append(shown.Text).Append('|');
        sb.Append(shown.Missing).Append('|').Append(shown.Foot).Append('|');
        // Instance IDs make swapping to a different sprite or texture redraw even when every word
        // is the same; 0 stands for none.
        sb.Append(shown.Picture != null ? shown.Picture.GetInstanceID() : 0).Append('|');
        sb.Append(shown.Texture != null ? shown.Texture.GetInstanceID() : 0).Append('|');
        foreach (var fact in shown.Facts)
            sb.Append(fact.Label).Append('=').Append(fact.Value).Append(';');
        // Row is part of the print, so moving a button to another row forces a full redraw and not
        // just a rewire.
        foreach (var each in shown.Buttons.Concat(shown.Groups.SelectMany(group => group.Value)))
            sb.Append(each.Label).Append(each.Active ? '+' : '-')
                .Append(each.Off ? 'x' : 'o').Append(each.Primary ? 'p' : 'n')
                .Append(each.Row).Append(';');
        // Group names and sizes are included so that moving a button from one group to another
        // also redraws.
        foreach (var group in shown.Groups)
            sb.Append(group.Key).Append('=').Append(group.Value.Count).Append(';');
        return sb.ToString();
    }

    /// <summary>
    /// The buttons in the order they are drawn: the ordinary ones first - by row
    /// when any asked for one - then the full-width ones, which always take
    /// the bottom of the panel.
    /// </summary>
    private static List<ToolButton> InOrder(Detail shown)
    {
        // This must give the same order Draw places buttons in, because Rewire pairs actions to
        // drawn buttons by index. GroupBy keeps the order of buttons inside a row.
        var normal = shown.Buttons.Where(button => !button.Primary).ToList();
        if (normal.Any(button => button.Row != 0))
            normal = normal.GroupBy(button => button.Row).OrderBy(row => row.Key)
                .SelectMany(row => row).ToList();
        normal.AddRange(shown.Buttons.Where(button => button.Primary));
        return normal;
    }

    /// <summary>
    /// Fit the panel to what each state asks for: its text, its buttons, and
    /// its lines.
    /// </summary>
    private Measured Measure(Detail shown, float wide)
    {
        var size = kit.Size;
        var gap = size * 0.4f;
        var facts = shown != null ? shown.Facts : new List<Fact>();
        var all = shown != null ? shown.Buttons : new List<ToolButton>();
        var normal = all.Where(button => !button.Primary).ToList();
        var primary = all.Where(button => button.Primary).ToList();
        var footText = shown?.Foot ?? "";
        // More than two full-width buttons get a tighter step: three at size 20 take 3 × 35 = 105
        // rather than 117.
        var primaryStep = primary.Count > 2 ? size * 1.75f : size * 1.95f;
        var primaryHeight = primary.Count * primaryStep;
        var hasPicture = shown != null && (shown.Picture != null || shown.Texture != null || shown.Missing != null);

        // As many buttons to a line as their labels leave room for.
        var perLine = Mathf.Max(1, normal.Count);
        // Starts with every button on one line and drops one per line until each label plus
        // padding fits its cell. For example, with wide 300 and gap 8, three to a line leaves (300
        // - 16) / 3 ≈ 94.7 per cell.
        while (perLine > 1 && !normal.All(button => kit.Measure(button.Label) + size * 0.8f
            <= (wide - (perLine - 1) * gap) / perLine))
            perLine--;

        // Buttons marked with rows break onto lines of their own, in order.
        var rows = normal.Any(button => button.Row != 0)
            ? normal.GroupBy(button => button.Row).OrderBy(row => row.Key)
                .Select(row => row.ToList()).ToList()
            : null;
        // How many lines the ordinary buttons take.
        var buttonLines = rows != null ? rows.Count
            : normal.Count == 0 ? 0 : (normal.Count + perLine - 1) / perLine;

        // A fact whose label and value do not fit side by side takes two lines.
        var twoLines = new bool[facts.Count];
        var factSpace = 0f;
        // twoLines has one entry per fact, but only the first MaxFacts are filled in, matching
        // what Draw shows.
        for (var i = 0; i < facts.Count && i < MaxFacts; i++)
        {
            twoLines[i] = kit.Measure(facts[i].Label) * 0.8f
                + kit.Measure(facts[i].Value) + size * 1.2f > wide;
            factSpace += twoLines[i] ? size * 2.3f : size * 1.25f;
        }

        // The groups, each the lines its own buttons need in turn.
        var groups = shown != null ? shown.Groups : new List<KeyValuePair<string, List<ToolButton>>>();
        var groupLines = new int[groups.Count];
        var groupSpace = 0f;
        for (var g = 0; g < groups.Count; g++)
        {
            var count = groups[g].Value.Count;
            var fit = Mathf.Max(1, count);
            // A group holding any narrow button never shrinks, so all its buttons stay on one
            // line. Draw places narrow groups on one line and depends on this.
            while (fit > 1 && !groups[g].Value.Any(button => button.Narrow)
                && !groups[g].Value.All(button => kit.Measure(button.Label) + size * 0.8f
                <= (wide - (fit - 1) * gap) / fit))
                fit--;
            groupLines[g] = fit;
            // A heading line when the group is named, then 1.75 size per line and 0.3 after. These
            // must match the steps Draw takes for each group.
            groupSpace += (string.IsNullOrEmpty(groups[g].Key) ? 0f : size * 1.1f)
                + (count + fit - 1) / fit * size * 1.75f + size * 0.3f;
        }

        // Everything under the title and text, in the same amounts Draw advances by. Draw sizes
        // the picture and words from whatever room is left over.
        var below = factSpace + (facts.Count > 0 ? size * 0.5f : 0f)
            + buttonLines * size * 1.75f + (footText.Length > 0 ? size * 1.1f : 0f)
            + (primary.Count > 0 ? primaryHeight + size * 0.4f : 0f)
            + groupSpace;

        return new Measured
        {
            Facts = facts, Normal = normal, Primary = primary, FootText = footText,
            PrimaryStep = primaryStep, PrimaryHeight = primaryHeight,
            HasPicture = hasPicture, PerLine = perLine, Rows = rows,
            ButtonLines = buttonLines, TwoLines = twoLines,
            Groups = groups, GroupLines = groupLines, Below = below
        };
    }

    /// <summary>How tall this part needs to be to show this much.</summary>
    internal float Needed(Detail shown, float width)
    {
        var size = kit.Size;
        var inset = size * 0.6f;
        var fit = Measure(shown, width - inset * 2f);
        var below = shown != null && !string.IsNullOrEmpty(shown.Text);
        // Two insets, 1.6 size for the title row, and two more for the words when there are any.
        return inset * 2f + size * 1.6f + (below ? size * 2f : 0f) + fit.Below;
    }

    /// <summary>Everything a state puts in a part, measured and laid out.</summary>
    private class Measured
    {
        internal List<Fact> Facts;
        internal List<ToolButton> Normal, Primary;
        internal string FootText;
        internal float PrimaryStep, PrimaryHeight;
        internal bool HasPicture;
        internal int PerLine;
        internal List<List<ToolButton>> Rows;
        internal int ButtonLines;
        internal bool[] TwoLines;
        internal List<KeyValuePair<string, List<ToolButton>>> Groups;
        internal int[] GroupLines;
        internal float Below;
    }

    internal void Hide()
    {
        Ui.SetActive(box, false);
        // Start and Done with nothing drawn between them, so no button from the last draw counts
        // as used.
        buttons.Start();
        buttons.Done();
        groupButtons.Start();
        groupButtons.Done();
    }

    internal void Draw(Func<Detail> make)
    {
        // Each part fails on its own, never taking the other down with it.
        try
        {
            var shown = make();
            var print = Fingerprint(shown);
            // When nothing in the fingerprint changed, the layout is already
            // right: only the buttons' actions need re-reading.
            if (print == drawn && shown != null)
            {
                Rewire(shown);
                return;
            }

            Draw(shown);
            drawn = print;
        }
        catch (Exception ex)
        {
            Plugin.WarnOnce($"A side panel could not be drawn: {ex}");
            // Forgets the print so the next call redraws in full rather than rewiring a half-drawn
            // part.
            drawn = null;
            // The cast picks the overload taking a Detail; a bare null would fit both Draw
            // overloads.
            try { Draw((Detail)null); }
            catch (Exception) { /* Nothing usable to show at all. */ }
        }
    }

    /// Re-read the action of each of a part's buttons, without redrawing it.
    private void Rewire(Detail shown)
    {
        var order = InOrder(shown);
        var activeButtons = buttons.All;
        // Bounded by Used in case the detail now has more buttons than were drawn.
        for (var i = 0; i < order.Count && i < buttons.Used; i++)
            activeButtons[i].Spot.Click = order[i].Off ? null : order[i].Click;
        // Same order as Draw's group loop: groups in turn, then each group's buttons in turn.
        var grouped = shown.Groups.SelectMany(group => group.Value).ToList();
        var activeGroupButtons = groupButtons.All;
        for (var i = 0; i < grouped.Count && i < groupButtons.Used; i++)
            activeGroupButtons[i].Spot.Click = grouped[i].Off ? null : grouped[i].Click;
    }

    private void Draw(Detail shown)
    {
        var size = kit.Size;
        var boundsWidth = box.rectTransform.rect.width;
        var boundsHeight = box.rectTransform.rect.height;
        var inset = size * 0.6f;
        var width = boundsWidth - inset * 2f;
        var gap = size * 0.4f;

        // The room does not bend to the buttons: what does not fit takes another line.
        var fit = Measure(shown, width);
        var facts = fit.Facts;
        var normal = fit.Normal;
        var primary = fit.Primary;
        var footText = fit.FootText;
        var primaryStep = fit.PrimaryStep;
        var primaryHeight = fit.PrimaryHeight;
        var hasPicture = fit.HasPicture;
        var perLine = fit.PerLine;
        var rows = fit.Rows;
        var buttonLines = fit.ButtonLines;
        var twoLines = fit.TwoLines;
        var groups = fit.Groups;
        var groupLines = fit.GroupLines;
        var below = fit.Below;

        text.text = shown?.Text ?? "";
        // The words never ask for more than four lines' worth of height.
        var textHeight = text.text.Length > 0
            ? Mathf.Min(text.GetPreferredValues(text.text, width, 0).y, size * 4f)
            : 0f;

        // A picture is only worth a fixed slice while there is spare height for
        // it without taking the words: otherwise it stays in one corner, small.
        var room = boundsHeight - inset * 2f - below;
        // An icon or texture may grow to 6.5 size, or the full width if that is smaller; a sprite
        // is held to 3.6 size.
        var preferred = shown != null && shown.Picture == null
            ? Mathf.Min(width, size * 6.5f) : size * 3.6f;
        // Large only if the title row and up to 1.8 size of words still leave the preferred square
        // and its gap. For example, at size 20 with room 300 and text 60: 300 - 32 - 36 = 232,
        // which is at least 130 + 6, so the picture is large.
        var large = hasPicture && room - size * 1.6f - Mathf.Min(textHeight, size * 1.8f)
            >= preferred + size * 0.3f;
        var beside = hasPicture && !large;
        var pictureHeight = beside ? size * 2.4f : size * 1.6f;
        // Never negative and never more than the words need.
        var textSpace = Mathf.Clamp(room - pictureHeight - (large ? preferred + size * 0.3f : 0f)
            - size * 0.3f, 0f, textHeight);

        var top = inset;
        // The picture when there is one; otherwise the icon.
        Ui.SetActive(picture, hasPicture && shown.Picture != null);
        Ui.SetActive(texture, hasPicture && shown.Picture == null);
        missing.text = shown?.Missing ?? "";
        Ui.SetActive(missing, hasPicture && shown.Texture == null && shown.Missing != null);
        if (hasPicture)
        {
            var shelf = large ? preferred : size * 2.2f;
            RectTransform cover;
            if (shown.Picture != null)
            {
                picture.sprite = shown.Picture;
                picture.color = kit.Like.color;
                cover = picture.rectTransform;
            }
            else
            {
                // With only a missing note there is no texture, so the black one sits behind the
                // note.
                texture.texture = shown.Texture != null ? shown.Texture : Texture2D.blackTexture;
                texture.color = Color.white;
                cover = texture.rectTransform;
            }
            // Large pictures are centred on their own shelf. Small ones sit at the left, and the
            // title moves 2.6 size right to clear them.
            Kit.Place(cover, large ? (boundsWidth - shelf) / 2f : inset, top, shelf, shelf);
            if (large) top += shelf + size * 0.3f;
        }

        title.text = shown?.Title ?? "";
        Ui.SetActive(title, title.text.Length > 0);
        var titleLeft = beside ? inset + size * 2.6f : inset;
        Kit.Place(title.rectTransform, titleLeft, top + (beside ? size * 0.5f : 0f),
            boundsWidth - titleLeft - inset, size * 1.4f);

        top += pictureHeight;

        // The words only when there is room for them, rather than squeezed flat.
        Ui.SetActive(text, textSpace >= size * 0.9f);
        if (textSpace >= size * 0.9f)
        {
            Kit.Place(text.rectTransform, inset, top, width, textSpace);
            top += textSpace + size * 0.3f;
        }

        Ui.SetActive(rule, facts.Count > 0);
        if (facts.Count > 0)
        {
            Kit.Place(rule.rectTransform, inset, top, width, kit.Thin);
            top += size * 0.5f;
        }

        for (var i = 0; i < MaxFacts; i++)
        {
            var on = i < facts.Count;
            Ui.SetActive(factLabels[i], on);
            Ui.SetActive(factValues[i], on);
            if (on)
            {
                var stacked = twoLines[i];
                factLabels[i].text = facts[i].Label.ToUpperInvariant();
                Kit.Place(factLabels[i].rectTransform, inset, top, width, size * 1.2f);
                factValues[i].text = facts[i].Value;
                Kit.Place(factValues[i].rectTransform, inset,
                    stacked ? top + size * 1.05f : top, width, size * 1.2f);
                top += stacked ? size * 2.3f : size * 1.25f;
            }
        }

        // The ordinary buttons sit above the full-width ones, perLine to a line
        // or in their marked rows.
        var step = (width - (perLine - 1) * gap) / perLine;
        // The top of the ordinary buttons, counted up from the bottom past the full-width stack.
        // The last line's 0.3 spacing is given back because nothing sits under it. For example,
        // with height 400, size 20, two primaries at 39 and two lines: 400 - 12 - 84 - 70 + 6 =
        // 240.
        var bottom = boundsHeight - inset - (primary.Count > 0 ? primaryHeight + size * 0.3f : 0f)
            - buttonLines * size * 1.75f + (buttonLines > 0 ? size * 0.3f : 0f);
        buttons.Start();
        if (rows != null)
        {
            for (var line = 0; line < rows.Count; line++)
            {
                // Each marked row shares the full width among its own buttons, whatever perLine
                // found.
                var cell = (width - (rows[line].Count - 1) * gap) / rows[line].Count;
                for (var col = 0; col < rows[line].Count; col++)
                {
                    var button = buttons.Next();
                    kit.Style(button, rows[line][col], 0.06f);
                    Kit.Place(button.Rect, inset + col * (cell + gap),
                        bottom + line * size * 1.75f, cell, size * 1.45f);
                }
            }
        }
        else for (var i = 0; i < normal.Count; i++)
        {
            var button = buttons.Next();
            kit.Style(button, normal[i], 0.06f);
            Kit.Place(button.Rect, inset + (i % perLine) * (step + gap),
                bottom + (i / perLine) * size * 1.75f, step, size * 1.45f);
        }

        // Full width at the bottom, so what the player reaches for first has the
        // biggest target. Each stacks under the one before.
        var padding = size * 0.25f;
        for (var i = 0; i < primary.Count; i++)
        {
            var button = buttons.Next();
            kit.Style(button, primary[i], 0.06f);
            // Only a set of one or two live full-width buttons gets the brighter box; the rest use
            // the usual shade.
            button.Box.color = kit.Faded(primary[i].Off ? 0.06f : primary.Count > 2 ? 0.06f : 0.22f);
            // Laid out from the bottom up, each primaryStep - padding tall, so a gap is left
            // between them.
            Kit.Place(button.Rect, inset, boundsHeight - inset - primaryHeight + i * primaryStep,
                width, primaryStep - padding);
        }
        buttons.Done();

        // Named groups, each on its own lines under a little heading.
        groupButtons.Start();
        var used = 0;
        for (var g = 0; g < groups.Count; g++)
        {
            if (!string.IsNullOrEmpty(groups[g].Key))
            {
                // Headings are made on first need and kept; the ones left over are hidden after
                // the loop.
                if (used == headings.Count)
                {
                    var heading = kit.Text("Heading", box.rectTransform, size * 0.75f);
                    heading.color = kit.Faded(0.7f);
                    headings.Add(heading);
                }
                var label = headings[used++];
                label.text = groups[g].Key;
                Ui.SetActive(label, true);
                Kit.Place(label.rectTransform, inset, top, width, size);
                top += size * 1.1f;
            }

            // As many to a line as the measure found room for.
            var groupPerLine = groupLines[g];
            var groupStep = (width - (groupPerLine - 1) * gap) / groupPerLine;
            // A group whose buttons ask for the narrow cell gets a single line
            // for them, with the others sharing what is left.
            var items = groups[g].Value;
            var narrowSize = size * 2.2f;
            var narrow = items.Count(each => each.Narrow);
            // Width left after the gaps and narrow cells, shared by the others. For example, width
            // 300, three buttons, one narrow at 44 and gap 8: (300 - 16 - 44) / 2 = 120. This is 0
            // when every button is narrow.
            var flex = items.Count > narrow
                ? (width - (items.Count - 1) * gap - narrow * narrowSize) / (items.Count - narrow) : 0f;
            var offset = inset;
            for (var i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var button = groupButtons.Next();
                kit.Style(button, item, 0.06f);
                button.Text.overflowMode = TextOverflowModes.Ellipsis;
                if (narrow > 0)
                {
                    var wide = item.Narrow ? narrowSize : flex;
                    Kit.Place(button.Rect, offset, top, wide, size * 1.45f);
                    offset += wide + gap;
                }
                else Kit.Place(button.Rect, inset + (i % groupPerLine) * (groupStep + gap),
                    top + (i / groupPerLine) * size * 1.75f, groupStep, size * 1.45f);
            }
            // For a narrow group groupPerLine equals its count, so this adds exactly the one line
            // it used.
            top += ((items.Count + groupPerLine - 1) / groupPerLine) * size * 1.75f + size * 0.3f;
        }
        groupButtons.Done();
        for (var i = used; i < headings.Count; i++)
            Ui.SetActive(headings[i], false);

        // Last, the foot: just above the buttons, or below whatever came
        // before it when that reaches further down.
        foot.text = footText;
        Ui.SetActive(foot, footText.Length > 0);
        if (footText.Length > 0)
            Kit.Place(foot.rectTransform, inset,
                Mathf.Max(top, bottom - size * (buttonLines > 0 ? 1.4f : 1.2f)), width, size);
    }

    /// Whether a ray hit one of this part's own buttons.
    internal HotSpot SpotAt(Vector3 world)
    {
        if (!Shown) return null;
        // Ordinary buttons are checked before grouped ones.
        return MenuView.SpotAt(buttons, world) ?? MenuView.SpotAt(groupButtons, world);
    }

    internal void Targets(RectTransform frame, RectTransform root, Steering steering)
    {
        if (!Shown) return;
        MenuView.Targets(frame, buttons, Zone.Panel, steering);
        MenuView.Targets(frame, groupButtons, Zone.Panel, steering);
    }

    internal Rect Area => box.rectTransform.rect;
    internal RectTransform Rect => box.rectTransform;
}
