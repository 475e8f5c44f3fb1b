/*
 * Builds a modal panel once and then redraws it to match whatever Window.Open holds. The
 * constructor creates a full-screen shade, a box with title, rule and close button, and a masked
 * viewport whose content holds the picture, side text, body text, input line, pooled buttons and
 * headings, plus a track and thumb. Tick, given the page rectangle, redraws when the open window
 * or an app's screen text changes, and otherwise refreshes the typed line. Draw stacks the content
 * top down, fits the box to the page and sets the range that the wheel and the grip clamp to.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

namespace ClickableTerminal;

/// <summary>
/// The pop-up: a title with a close button, an optional picture with side
/// text, body text, an input line and groups of buttons. Content taller than
/// the room on the page scrolls inside the panel.
/// </summary>
internal class WindowPart {
    private readonly Kit kit;
    private readonly Terminal terminal;
    private readonly RectTransform root;

    private readonly Image shade;
    private readonly Image box;
    private readonly TextMeshProUGUI title;
    private readonly Image rule;
    private readonly Button close;

    private readonly RectTransform view;
    private readonly RectTransform content;
    private readonly RawImage picture;
    private readonly TextMeshProUGUI missing, side, text;
    private readonly Image input;
    private readonly TextMeshProUGUI inputText;
    private readonly Buttons buttons;
    private readonly List<TextMeshProUGUI> headings = [];

    private readonly Image track;
    private readonly Image thumb;
    private readonly Grip grip;

    /// <summary>
    /// The window last drawn, compared by reference with Window.Open on each Tick.
    /// </summary>
    private Window? shown;
    /// <summary>
    /// Current scroll offset of the content and its largest allowed value; most is zero when
    /// everything fits.
    /// </summary>
    private float scroll, most;
    /// <summary>
    /// Title of the last drawn window, used to keep the scroll offset across redraws of the same
    /// window.
    /// </summary>
    private string? titleShown;

    internal bool Open => shown != null;

    /// <summary>True while the open window shows an app's screen text.</summary>
    internal bool IsApp => shown is { App: true };
    internal TMP_Text? Text => shown == null ? null : text;

    internal WindowPart(Kit kit, Terminal terminal, RectTransform root) {
        this.kit = kit;
        this.terminal = terminal;
        this.root = root;
        float size = kit.Size;
        shade = kit.Box("Shade", root, new Color(0, 0, 0, .72f));
        Ui.Stretch(shade.rectTransform);
        Ui.SetActive(shade, false);
        box = kit.Box("Window", root, new Color(.02f, .06f, .03f, .97f));
        kit.Outline(box.rectTransform, kit.Thin * 1.5f, kit.Faded(.95f));
        title = kit.Text("Title", box.rectTransform, size * 1.15f);
        title.overflowMode = TextOverflowModes.Ellipsis;
        rule = kit.Box("Rule", box.rectTransform, kit.Faded(.7f));
        close = kit.Button("Close", box.rectTransform, size);
        close.Text.text = "X";
        close.Box.color = kit.Faded(.08f);
        Ui.TintOutline(close.Frame, kit.Faded(.9f));
        close.Spot.Click = Window.Close;

        // RectMask2D clips the content to this viewport, so rows scrolled outside it are hidden;
        // the layer is copied from root to keep it with the rest of the screen.
        GameObject viewport = new("View", typeof(RectTransform), typeof(RectMask2D)) {
            layer = root.gameObject.layer,
        };
        view = (RectTransform)viewport.transform;
        view.SetParent(box.rectTransform, false);
        content = kit.Holder("Content", view);

        picture = kit.Icon(content);
        missing = kit.Text("Missing", picture.rectTransform, size * .9f);
        missing.text = "[ NO IMAGE ]";
        missing.alignment = TextAlignmentOptions.Center;
        missing.color = kit.Faded(.5f);
        Ui.Stretch(missing.rectTransform);
        side = kit.Text("Side", content, size * .9f);
        side.enableWordWrapping = true;
        side.alignment = TextAlignmentOptions.TopLeft;
        text = kit.Text("Text", content, size * .9f);
        text.enableWordWrapping = true;
        text.overflowMode = TextOverflowModes.Overflow;
        text.alignment = TextAlignmentOptions.TopLeft;

        input = kit.Box("Input", content, new Color(0, 0, 0, .5f));
        kit.Outline(input.rectTransform, kit.Thin, kit.Faded(.9f));
        inputText = kit.Text("Typed", input.rectTransform, size * 1.1f);
        Ui.Stretch(inputText.rectTransform);
        inputText.margin = new Vector4(size * .5f, 0, size * .5f, 0);
        Ui.SetActive(input, false);

        buttons = new Buttons(kit, content, "Button", size);
        track = kit.Box("Track", box.rectTransform, kit.Faded(.25f));
        thumb = kit.Box("Thumb", box.rectTransform, kit.Faded(.9f));
        // Dragging scales the grip's position by most, the full scroll range.
        grip = new Grip(track.rectTransform, thumb.rectTransform, size * .6f, along => ScrollTo(along * most));
        Ui.SetActive(box, false);
    }

    // ---- state -------------------------------------------------------------

    internal void Tick(Rect page) {
        // Any change of open window, closing included, redraws; since Forget clears shown, a
        // window still open is drawn again on the next Tick.
        if (Window.Open != shown) {
            shown = Window.Open;
            Draw(page);
        } else if (shown is { App: true }) {
            // Redraw only when the app's screen text actually changes, so the
            // panel is not resized on every frame.
            string now = terminal.screenText.text.Trim('\n', '\r');
            if (now != shown.Text) {
                shown.Text = now;
                Draw(page);
            }
        } else if (shown is { Send: not null }) {
            // A window with an input line and no app text only refreshes the typed line each
            // frame.
            ShowTyped();
        }
    }

    internal void Forget() {
        shown = null;
        Ui.SetActive(shade, false);
        Ui.SetActive(box, false);
    }

    /// <summary>Wheel scroll. True only when something moved.</summary>
    internal bool Scroll(int by) => ScrollTo(scroll + Mathf.Sign(by) * kit.Size * 1.4f);

    private bool ScrollTo(float to) {
        float before = scroll;
        // Clamped to the range set by Draw; a positive y moves the content up inside the masked
        // view.
        scroll = Mathf.Clamp(to, 0, most);
        content.anchoredPosition = new Vector2(0, scroll);
        PlaceThumb();
        return scroll != before;
    }

    private void PlaceThumb() {
        bool show = most > 0;
        Ui.SetActive(track, show);
        Ui.SetActive(thumb, show);
        if (!show) {
            return;
        }
        Rect view = this.view.rect;
        // Thumb length is the view's share of the whole content, at least one kit size, e.g. view
        // 100 and most 100 give 100 * 100 / 200 = 50.
        float size = Mathf.Max(kit.Size, view.height * view.height / (view.height + most));
        float x = this.view.anchoredPosition.x + view.width + kit.Size * .35f;
        // The view's anchored y is negated to give its top offset; most is above zero here, so the
        // division below is defined.
        float top = -this.view.anchoredPosition.y;
        Kit.Place(track.rectTransform, x, top, kit.Thin * 2, view.height);
        Kit.Place(thumb.rectTransform, x - kit.Thin, top + (view.height - size) * scroll / most, kit.Thin * 4, size);
    }

    /// <summary>Arrow scroll, but only for a window with nowhere else for the arrows to go.</summary>
    internal bool ScrollFrom(bool down) => shown!.Buttons.Count == 0 && shown.Groups.Count == 0 && Scroll(down ? 1 : -1);

    /// <summary>True while a world point is over the part of the window showing, not scrolled past it.</summary>
    internal bool InView(Vector3 world) => shown != null && view.rect.Contains(view.InverseTransformPoint(world));

    /// <summary>The terminal's current screen text, without surrounding line breaks.</summary>
    internal string Screen() => terminal.screenText.text.Trim('\n', '\r');

    internal HotSpot? SpotAt(Vector3 world) {
        HotSpot? onGrip = grip.At(world);
        if (onGrip != null) {
            return onGrip;
        }
        // Buttons scrolled out of view do not count.
        if (close.Spot.Click != null && MenuView.Under(close.Rect, world)) {
            return MenuView.At(close.Spot, close.Rect);
        }
        foreach (Button button in buttons.All) {
            if (button.Shown && button.Spot.Click != null && InView(button) && MenuView.Under(button.Rect, world)) {
                return MenuView.At(button.Spot, button.Rect);
            }
        }
        return null;
    }

    internal void Targets(RectTransform frame, Steering steering) {
        // The close button is always a target; the whole box is added last as an area for
        // Zone.Window.
        steering.Add(frame, close.Rect, Zone.Window, .5f);
        foreach (Button button in buttons.All) {
            if (button.Shown && button.Spot.Click != null && InView(button)) {
                steering.Add(frame, button.Rect, Zone.Window, .5f);
            }
        }
        steering.Area(frame, box.rectTransform, box.rectTransform.rect, Zone.Window);
    }

    /// <summary>A button counts as in view when its centre is.</summary>
    private bool InView(Button button) {
        // Goes from the button's own space through world space into the viewport's, where the
        // viewport's rect can test it.
        Vector3 local = view.InverseTransformPoint(button.Rect.TransformPoint(button.Rect.rect.center));
        return view.rect.Contains(local);
    }

    private void ShowTyped() {
        string typed = Commands.Typed(terminal);
        // The shown text is cut to the window's Longest characters, then drawn as a prompt with a
        // trailing cursor.
        if (typed.Length > shown!.Longest) {
            typed = typed[..shown.Longest];
        }
        string show = "> " + typed + "_";
        if (inputText.text != show) {
            inputText.text = show;
        }
    }

    /// <summary>
    /// Narrow tools get a fixed 2.2 kit sizes; others fit their label plus 0.8 kit sizes of padding
    /// when bare, or 1.6 otherwise.
    /// </summary>
    private float Width(ToolButton tool) => tool.Narrow ? kit.Size * 2.2f : kit.Measure(tool.Label) + (tool.Bare ? kit.Size * .8f : kit.Size * 1.6f);
    private TextMeshProUGUI Heading(ref int used) {
        // Headings are pooled: used counts those taken in this Draw, the pool grows by one when it
        // runs out, and Draw hides the rest afterwards.
        if (used == headings.Count) {
            headings.Add(kit.Text("Heading", content, kit.Size * .8f));
        }
        TextMeshProUGUI label = headings[used++];
        Ui.SetActive(label, true);
        return label;
    }

    internal void Draw(Rect page) {
        // Moving both to the end of their parent's children draws them over everything else under
        // root, with the box above the shade.
        shade.rectTransform.SetAsLastSibling();
        box.rectTransform.SetAsLastSibling();
        Ui.SetActive(shade, shown != null);
        Ui.SetActive(box, shown != null);
        if (shown == null) {
            return;
        }
        float size = kit.Size;
        // Panel width is the page less both margins, capped at 32 kit sizes; y runs down the
        // content as each row is placed.
        float width = Mathf.Min(page.width - kit.Margin * 2, size * 32);
        float pad = size * .8f;
        float inner = width - pad * 2;
        float head = size * 2.3f;
        float y = 0;
        int used = 0;
        buttons.Start();

        // With NoPicture and no texture the slot is still laid out, black, with the no-image label
        // over it.
        bool hasPicture = shown.Texture != null || shown.NoPicture;
        Ui.SetActive(picture, hasPicture);
        Ui.SetActive(missing, shown.Texture == null);
        side.text = shown.Side ?? "";
        Ui.SetActive(side, side.text.Length > 0);
        if (hasPicture || side.text.Length > 0) {
            // Defaults to 4:3 without a texture; the height is floored at 1 so a zero-height
            // texture cannot divide by zero.
            float aspect = shown.Texture != null ? shown.Texture.width / Mathf.Max(1, (float)shown.Texture.height) : 4f / 3f;
            // e.g. Size 10 and inner 300 give min(90, 135) = 90 wide, and a 200 by 100 texture
            // then stands 45 tall; side text takes the width right of the picture and its gap.
            float pictureWidth = hasPicture ? Mathf.Min(size * 9, inner * .45f) : 0;
            float indent = hasPicture ? pictureWidth + size * .8f : 0;
            float sideHeight = side.text.Length > 0 ? side.GetPreferredValues(side.text, inner - indent, 0).y : 0;
            float pictureHeight = 0;
            if (hasPicture) {
                picture.texture = shown.Texture != null ? shown.Texture : Texture2D.blackTexture;
                pictureHeight = shown.Texture != null ? pictureWidth / aspect : pictureWidth * .75f;
                Kit.Place(picture.rectTransform, 0, 0, pictureWidth, pictureHeight);
            }
            Kit.Place(side.rectTransform, indent, 0, inner - indent, sideHeight);
            y += Mathf.Max(pictureHeight, sideHeight) + size * .8f;
        }

        text.text = shown.Text ?? "";
        text.enableWordWrapping = !shown.App;
        text.fontSize = size * .9f;
        // App screen text keeps its own line layout unwrapped and shrinks when its widest line is
        // wider than the panel, e.g. inner 300 and a 400-wide line at font 9 give 9 * 300 / 400 =
        // 6.75.
        if (shown.App && text.text.Length > 0) {
            float wide = text.GetPreferredValues(text.text).x;
            if (wide > inner) {
                text.fontSize = size * .9f * inner / wide;
            }
        }
        float textHeight = text.text.Length > 0 ? text.GetPreferredValues(text.text, inner, 0).y : 0;
        Kit.Place(text.rectTransform, 0, y, inner, textHeight);
        if (textHeight > 0) {
            y += textHeight + size * .6f;
        }

        Ui.SetActive(input, shown.Send != null);
        if (shown.Send != null) {
            Kit.Place(input.rectTransform, 0, y, inner, size * 1.9f);
            ShowTyped();
            y += size * 2.5f;
        }

        // A copy, so the unnamed trailing group built from Buttons never changes the window's own
        // Groups.
        List<KeyValuePair<string, List<ToolButton>>> groups = new(shown.Groups);
        if (shown.Buttons.Count > 0) {
            groups.Add(new KeyValuePair<string, List<ToolButton>>(null!, shown.Buttons));
        }
        foreach (KeyValuePair<string, List<ToolButton>> group in groups) {
            // In-line groups put the name on the left and the buttons right-aligned on the same
            // row, placed from the last button leftwards; the label then ends 0.3 kit sizes before
            // the leftmost button.
            if (shown.GroupsInLine && !string.IsNullOrEmpty(group.Key)) {
                TextMeshProUGUI label = Heading(ref used);
                label.text = group.Key;
                label.color = kit.Like.color;
                label.fontSize = size * .9f;
                float right = inner;
                for (int i = group.Value.Count - 1; i >= 0; i--) {
                    float wide = Width(group.Value[i]);
                    right -= wide;
                    Add(group.Value[i], right, y, wide);
                    right -= size * .3f;
                }
                Kit.Place(label.rectTransform, 0, y + size * .15f, right - size * .3f, size * 1.3f);
                y += size * 1.75f;
            } else {
                if (!string.IsNullOrEmpty(group.Key)) {
                    TextMeshProUGUI label = Heading(ref used);
                    label.text = group.Key;
                    label.color = kit.Faded(.7f);
                    label.fontSize = size * .8f;
                    Kit.Place(label.rectTransform, 0, y, inner, size * 1.1f);
                    y += size * 1.3f;
                }
                float x = 0;
                foreach (ToolButton tool in group.Value) {
                    float wide = Mathf.Min(Width(tool), inner);
                    // A row wraps only when it already holds a button, so a button clamped to the
                    // full width is still placed rather than leaving an empty row.
                    if (x > 0 && x + wide > inner) {
                        x = 0;
                        y += size * 1.8f;
                    }
                    Add(tool, x, y, wide);
                    x += wide + size * .5f;
                }
                if (group.Value.Count > 0) {
                    y += size * 2.2f;
                }
            }
        }

        if (shown.RightButtons.Count > 0) {
            // When Buttons exist, y has just passed their last row by 2.2 kit sizes, so stepping
            // back puts the right buttons on that row; otherwise they get a row of their own.
            float row = shown.Buttons.Count > 0 ? y - size * 2.2f : y;
            float right = inner;
            for (int i = shown.RightButtons.Count - 1; i >= 0; i--) {
                float wide = Width(shown.RightButtons[i]);
                right -= wide;
                Add(shown.RightButtons[i], right, row, wide);
                right -= size * .5f;
            }
            if (shown.Buttons.Count == 0) {
                y += size * 2.2f;
            }
        }
        buttons.Done();
        for (int i = used; i < headings.Count; i++) {
            Ui.SetActive(headings[i], false);
        }

        // Content height drops the trailing gap, less after buttons than after text, and is at
        // least one kit size.
        float full = Mathf.Max(size, y - (groups.Count > 0 || shown.RightButtons.Count > 0 ? size * .4f : size * .6f));
        // The viewport gets the content height when it fits, or else what the page leaves below
        // the header and bottom pad, e.g. page 300, Size 10: 300 - 23 - 8 = 269, so content 400
        // leaves most = 131.
        float room = Mathf.Min(full, page.height - head - pad);
        float height = head + room + pad;
        Kit.Place(box.rectTransform, page.x + (page.width - width) / 2, page.y + (page.height - height) / 2, width, height);
        title.text = shown.Title ?? "";
        Kit.Place(title.rectTransform, pad, size * .45f, width - pad * 2 - size * 2, size * 1.4f);
        Kit.PlaceRight(close.Rect, pad * .6f, size * .4f, size * 1.6f, size * 1.5f);
        Kit.Place(rule.rectTransform, pad * .6f, size * 2.05f, width - pad * 1.2f, kit.Thin);
        Kit.Place(view, pad, head, inner, room);
        most = Mathf.Max(0, full - room);
        // Redrawing the same title keeps the reader's place, clamped to the new range; a different
        // title starts at the top.
        scroll = shown.Title == titleShown ? Mathf.Min(scroll, most) : 0;
        titleShown = shown.Title;
        Kit.Place(content, 0, -scroll, inner, full);
        PlaceThumb();

        // Takes the next pooled button, styles it from the tool and places it one and a half kit
        // sizes tall.
        void Add(ToolButton tool, float left, float top, float wide) {
            Button button = buttons.Next();
            kit.Style(button, tool, .06f);
            Kit.Place(button.Rect, left, top, wide, size * 1.5f);
        }
    }
}
