using UnityEngine;

namespace ClickableTerminal;

/// <summary>
/// Taking a strip off a rectangle: the piece back and what is left over. Layout is a chain of
/// these - the panes cut their frame down to their own box, and within it the columns and rows
/// come off the same way.
/// </summary>
internal static class Cut
{
    internal static Rect Top(ref Rect area, float height)
    {
        Rect strip = new Rect(area.x, area.y, area.width, height);
        // Y grows downward, the way Place measures from the top. Cutting 30 off y 0, height 100
        // returns 0..30 and leaves 30..100.
        area = new Rect(area.x, area.y + height, area.width, area.height - height);
        return strip;
    }

    internal static Rect Bottom(ref Rect area, float height)
    {
        Rect strip = new Rect(area.x, area.yMax - height, area.width, height);
        // The strip comes off the far end, so the start stays put and only the height shrinks.
        area = new Rect(area.x, area.y, area.width, area.height - height);
        return strip;
    }

    /// <summary>
    /// Nothing is clamped: a cut wider than the area leaves a negative width behind.
    /// </summary>
    internal static Rect Left(ref Rect area, float width)
    {
        Rect strip = new Rect(area.x, area.y, width, area.height);
        area = new Rect(area.x + width, area.y, area.width - width, area.height);
        return strip;
    }

    internal static Rect Right(ref Rect area, float width)
    {
        Rect strip = new Rect(area.xMax - width, area.y, width, area.height);
        area = new Rect(area.x, area.y, area.width - width, area.height);
        return strip;
    }

    internal static Rect Inset(Rect area, float left, float top, float right, float bottom) =>
        new Rect(area.x + left, area.y + top, area.width - left - right, area.height - top - bottom);
}
