using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

/// <summary>
/// One font size. Every size is the terminal's own, scaled, so the space every character
/// takes is a number we already have.
/// </summary>
internal class Kit
{
    internal readonly TMP_Text Like;
    internal readonly float Head;
    internal readonly float Size;
    internal readonly float Margin;
    internal readonly float CharWidth;
    internal readonly float Scale;

    internal Kit(TMP_Text like, float scale, RectTransform root)
    {
        Like = like;
        Scale = scale;
        Head = like.fontSize;
        Size = Head * scale;
        Margin = Size * 0.6f;
        // Ten zeros are measured at the terminal's size and averaged, then scaled like everything
        // else.
        CharWidth = like.GetPreferredValues(new string('0', 10)).x / 10f * scale;

        // One hidden text to measure with - TMP lays out exactly like it renders, so its
        // preferred width is the truth.
        measurer = Text("Measure", root, Size);
        // It is invisible but stays active, so TMP still lays it out for measuring.
        measurer.color = Color.clear;
        Place(measurer.rectTransform, 0, 0, 0, 0);
    }

    /// <summary>One step of line, for outlines - thoughtful, never a hairline.</summary>
    internal float Thin => Mathf.Max(1f, Head * 0.08f);

    internal Color Faded(float alpha) =>
        new(Like.color.r, Like.color.g, Like.color.b, alpha);

    /// <summary>
    /// Null measures as an empty string.
    /// </summary>
    internal float Width(string text) => measurer.GetPreferredValues(text ?? "").x;

    /// <summary>Measured narrower than it renders, so filling the measured space fills the drawn one.</summary>
    internal float Measure(string text) => Width(text) * 0.9f;

    private readonly TextMeshProUGUI measurer;

    /// <summary>One line laid out the terminal's way and coloured the terminal's colour.</summary>
    internal TextMeshProUGUI Text(string name, RectTransform parent, float size) =>
        Ui.NewText(name, parent, Like, size);

    /// <summary>A filled rectangle - the panels, and the backdrop behind each one.</summary>
    internal Image Box(string name, RectTransform parent, Color color)
    {
        Image image = Ui.NewBox(name, parent);
        image.color = color;
        return image;
    }

    /// <summary>One framing line around a rectangle the same size.</summary>
    internal RectTransform Outline(RectTransform parent, float thickness, Color color)
    {
        RectTransform frame = Ui.NewOutline("Frame", parent, thickness);
        Ui.TintOutline(frame, color);
        return frame;
    }

    /// <summary>A panel: a filled rectangle with its frame - what every raised thing is made of.</summary>
    internal Image FramedBox(string name, RectTransform parent, float fill, float frame)
    {
        Image image = Box(name, parent, Faded(fill));
        // The frame hangs under the box, so it follows the box's size and visibility.
        Outline(image.rectTransform, Thin, Faded(frame));
        return image;
    }

    /// <summary>An empty holder under a parent, for grouping what is drawn in it.</summary>
    internal RectTransform Holder(string name, RectTransform parent)
    {
        // The parent's layer is copied so the holder is drawn with what it sits under.
        RectTransform rect = (RectTransform)new GameObject(name,
            typeof(RectTransform)) { layer = parent.gameObject.layer }.transform;
        rect.SetParent(parent, false);
        return rect;
    }

    /// <summary>An icon that draws nothing until it is given a picture.</summary>
    internal RawImage Icon(RectTransform parent)
    {
        GameObject gameObject = new GameObject("Icon",
            typeof(RectTransform), typeof(RawImage)) { layer = parent.gameObject.layer };
        gameObject.transform.SetParent(parent, false);
        // It stays hidden until a picture is set on it.
        gameObject.SetActive(false);

        RawImage image = gameObject.GetComponent<RawImage>();
        // Clicks pass through to the button beneath instead of stopping on the icon.
        image.raycastTarget = false;
        return image;
    }

    /// <summary>A picture's square, kept at the picture's own aspect.</summary>
    internal Image Picture(RectTransform parent)
    {
        GameObject gameObject = new GameObject("Picture",
            typeof(RectTransform), typeof(Image)) { layer = parent.gameObject.layer };
        gameObject.transform.SetParent(parent, false);

        Image image = gameObject.GetComponent<Image>();
        image.raycastTarget = false;
        image.preserveAspect = true;
        return image;
    }

    /// <summary>A button's whole parts: a framed box and its words.</summary>
    internal Button Button(string name, RectTransform parent, float fontSize)
    {
        Image box  = Ui.NewBox(name, parent);
        RectTransform frame = Ui.NewOutline("Frame", box.rectTransform, Thin);

        TextMeshProUGUI label = Text("Label", box.rectTransform, fontSize);
        label.alignment = TextAlignmentOptions.Center;
        label.overflowMode = TextOverflowModes.Overflow;
        Ui.Stretch(label.rectTransform);

        Image picture = Picture(box.rectTransform);
        // Hidden until a button is given a picture to show.
        Ui.SetActive(picture, false);

        return new Button { Box = box, Frame = frame, Text = label, Marker = Icon(box.rectTransform), Picture = picture };
    }

    /// <summary>A command's look: dim while it has nothing to show, framed and tinted outward when on.</summary>
    internal void Style(Button button, ToolButton tool, float fill = 0.06f)
    {
        button.Text.text = tool.Label;
        button.Text.color = tool.Off ? Faded(0.45f) : Like.color;
        // A bare command draws no box or frame and takes no click; one that is off keeps its
        // frame, dimmed, but loses its click.
        button.Box.color = tool.Bare ? Color.clear : Faded(tool.Active ? 0.3f : fill);
        Ui.TintOutline(button.Frame, tool.Bare ? Color.clear : Faded(tool.Off ? 0.4f : 0.85f));
        button.Spot.Click = tool.Off || tool.Bare ? null : tool.Click;
        Ui.SetActive(button.Box, true);
    }

    /// <summary>The image for a flag, set just after its label, at the label's ink.</summary>
    internal void Marker(RawImage marker, Marker kind, TMP_Text text, string label, float left, float height, float room = float.MaxValue)
    {
        float size = Size * 0.95f;
        // Here gets the pin; every other kind gets the padlock.
        marker.texture = kind == ClickableTerminal.Marker.Here ? CursorArt.Pin() : CursorArt.Padlock();
        marker.color = text.color;

        // GetPreferredValues wraps a too-long string and reports only its first line's
        // width, so anything asking for more than the column has must be capped by it.
        float width = size * marker.texture.width / marker.texture.height;

        // It sits 0.6 of a line past the label's ink and is centred in the row's height.
        Place(marker.rectTransform,
            left + Mathf.Min(text.GetPreferredValues(label).x, room) + Size * 0.6f,
            (height - size) / 2f, width, size);
    }

    /// <summary>A rectangle placed from its parent's top-left corner.</summary>
    internal static void Place(RectTransform rect, float left, float top, float width, float height)
    {
        // Anchors and pivot sit at the top-left, and since Unity's y points up, the top offset is
        // negated.
        rect.pivot = rect.anchorMin = rect.anchorMax = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(left, -top);
        rect.sizeDelta = new Vector2(width, height);
    }

    internal static void Place(RectTransform rect, Rect area) => Place(rect, area.x, area.y, area.width, area.height);

    /// <summary>Pinned to the right edge - for text that is right-aligned, which fills its size.</summary>
    internal static void PlaceRight(RectTransform rect, float right, float top, float width, float height)
    {
        // Same as Place, but from the top-right corner, so the right offset is negated too.
        rect.anchorMin = rect.anchorMax = rect.pivot = Vector2.one;
        rect.anchoredPosition = new Vector2(-right, -top);
        rect.sizeDelta = new Vector2(width, height);
    }
}
