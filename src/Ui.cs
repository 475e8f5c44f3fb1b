using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

/// <summary>The few ways everything this mod draws is made and placed on the terminal's canvas.</summary>
internal static class Ui
{
    /// <summary>Shows or hides what a component is on, leaving it alone when it already is so.</summary>
    internal static void SetActive(Component part, bool active)
    {
        // A null part is ignored.
        if (part != null && part.gameObject.activeSelf != active) part.gameObject.SetActive(active);
    }

    /// <summary>Fills its parent exactly.</summary>
    internal static void Stretch(RectTransform rect)
    {
        rect.anchorMin = Vector2.zero;
        rect.anchorMax = Vector2.one;
        rect.pivot = new Vector2(0.5f, 0.5f);
        rect.anchoredPosition = Vector2.zero;
        rect.sizeDelta = Vector2.zero;
    }

    /// <summary>A text under a parent, set like the terminal's own text: its font and colour, at a size.</summary>
    internal static TextMeshProUGUI NewText(string name, RectTransform parent, TMP_Text like, float size)
    {
        // The parent's layer is copied so that a camera drawing the parent's layer also draws
        // this.
        GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(TextMeshProUGUI)) { layer = parent.gameObject.layer };
        // false keeps the local placement, measured in the parent's space, rather than the world
        // position.
        gameObject.transform.SetParent(parent, false);
        TextMeshProUGUI text = gameObject.GetComponent<TextMeshProUGUI>();
        text.font = like.font;
        text.color = like.color;
        text.fontSize = size;
        text.richText = true;
        text.enableWordWrapping = true;
        text.alignment = TextAlignmentOptions.Left;
        // The text takes no UI raycasts.
        text.raycastTarget = false;
        return text;
    }

    /// <summary>A filled rectangle under a parent.</summary>
    internal static Image NewBox(string name, RectTransform parent)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform), typeof(Image)) { layer = parent.gameObject.layer };
        gameObject.transform.SetParent(parent, false);
        Image image = gameObject.GetComponent<Image>();
        image.raycastTarget = false;
        return image;
    }

    /// <summary>A frame of four thin lines over the whole of its parent.</summary>
    internal static RectTransform NewOutline(string name, RectTransform parent, float thickness)
    {
        GameObject gameObject = new GameObject(name, typeof(RectTransform)) { layer = parent.gameObject.layer };
        RectTransform frame = (RectTransform)gameObject.transform;
        frame.SetParent(parent, false);
        // The frame matches its parent, so the lines fall on the parent's edges.
        Stretch(frame);
        // Top, bottom, left, right: each anchored along its own edge.
        Line(frame, new Vector2(0, 1), new Vector2(1, 1), new Vector2(0, thickness));
        Line(frame, new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, thickness));
        Line(frame, new Vector2(0, 0), new Vector2(0, 1), new Vector2(thickness, 0));
        Line(frame, new Vector2(1, 0), new Vector2(1, 1), new Vector2(thickness, 0));
        return frame;
    }

    private static void Line(RectTransform frame, Vector2 from, Vector2 to, Vector2 size)
    {
        RectTransform line = NewBox("Line", frame).rectTransform;
        line.anchorMin = from;
        line.anchorMax = to;
        // The pivot sits on the anchored edge, so the thickness grows inward. Width or height
        // spans the anchors, since that part of sizeDelta is 0.
        line.pivot = from;
        line.anchoredPosition = Vector2.zero;
        line.sizeDelta = size;
    }

    /// <summary>Colours the lines of a frame made by NewOutline.</summary>
    internal static void TintOutline(RectTransform frame, Color color)
    {
        if (frame == null) return;
        // true also reaches inactive lines, so a hidden frame is already tinted when it is shown.
        foreach (Image line in frame.GetComponentsInChildren<Image>(true)) line.color = color;
    }

    /// <summary>The box the game draws behind its credits readout, or null where it has none.</summary>
    internal static RectTransform CreditsBox(TextMeshProUGUI readout)
    {
        RectTransform parent = readout != null ? readout.transform.parent as RectTransform : null;
        // Only a parent that draws something counts as the box.
        return parent != null && parent.GetComponent<Graphic>() != null ? parent : null;
    }

    /// <summary>Along the top of its parent, inset from both sides, at a distance from the top.</summary>
    internal static void PinToTop(RectTransform rect, float left, float top, float right, float height)
    {
        rect.anchorMin = new Vector2(0, 1);
        rect.anchorMax = new Vector2(1, 1);
        rect.pivot = new Vector2(0, 1);
        rect.anchoredPosition = new Vector2(left, -top);
        // A negative delta shrinks the anchored span. A parent 500 wide with left 10 and right 20
        // gives a width of 470.
        rect.sizeDelta = new Vector2(-left - right, height);
    }

    /// <summary>Over an area given in its parent's own space.</summary>
    internal static void Place(RectTransform rect, Rect area)
    {
        RectTransform parent = (RectTransform)rect.parent;
        // Anchoring at the parent's pivot makes anchoredPosition read in the parent's rect space.
        // A 200×100 parent with a centre pivot spans -100,-50 to 100,50.
        rect.anchorMin = rect.anchorMax = parent.pivot;
        // A zero pivot makes area.min the lower-left corner.
        rect.pivot = Vector2.zero;
        rect.anchoredPosition = area.min;
        rect.sizeDelta = area.size;
    }
}
