using System;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

/// <summary>
/// A scrollbar's drag region: the thumb and the stretch of track above and below it, and what
/// happens when the player drags it. Every pane draws its own bar, but the dragging is not
/// theirs to carry - the frame reads the hand once, and asks whichever bar it is over.
/// </summary>
internal class Grip
{
    private readonly RectTransform track;
    private readonly RectTransform thumb;
    private readonly float reach;

    internal readonly HotSpot Spot = new();

    internal Grip(RectTransform track, RectTransform thumb, float reach, Action<float> moveTo)
    {
        this.track = track;
        this.thumb = thumb;
        this.reach = reach;
        // The hit area below is taken in the thumb's own space, not the track's.
        Spot.Space = thumb;

        // The world point is turned into a 0-to-1 position before the pane sees it.
        Spot.Drag = world => moveTo(Along(world));

        // The thumb's own look while it is held, so the drag is seen and not just done.
        Graphic look = thumb.GetComponent<Graphic>();
        Color normal = Color.clear;
        Spot.Holding = held =>
        {
            if (look == null) return;
            if (held)
            {
                // The colour is stored at the press, so the darkened one is never saved as the
                // normal one. Clear means no press has been stored yet, so there is nothing to
                // restore.
                normal = look.color;
                look.color = Color.Lerp(normal, Color.black, 0.45f);
            }
            else if (normal != Color.clear) look.color = normal;
        };
    }

    /// <summary>The drag this bar owns at a world point, or none if the point is not on it.</summary>
    internal HotSpot At(Vector3 world)
    {
        if (!thumb.gameObject.activeInHierarchy || !track.gameObject.activeInHierarchy) return null;

        Rect t = track.rect;
        // The track is widened sideways by reach, but never above or below it.
        if (!Rect.MinMaxRect(t.xMin - reach, t.yMin, t.xMax + reach, t.yMax)
            .Contains(track.InverseTransformPoint(world))) return null;

        // Read fresh on every lookup, so a thumb resized by the pane is matched at its current
        // size.
        Spot.Area = thumb.rect;
        return Spot;
    }

    /// <summary>How far along the track a world point is, 0 to 1 - the top is 0.</summary>
    internal float Along(Vector3 world)
    {
        Rect t = track.rect;
        float thumb = this.thumb.rect.height;
        float y = track.InverseTransformPoint(world).y;

        // the thumb's centre, not its top edge, reaches the end of the track
        return Mathf.Clamp01((t.yMax - y - thumb / 2) / Mathf.Max(1f, t.height - thumb));
    }
}
