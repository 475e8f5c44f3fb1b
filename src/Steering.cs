/*
 * Builds a list of clickable targets, each a point, bounds and zone expressed in one frame's local
 * space, and moves a selection between them by direction. Callers clear the list, add targets and
 * optional zone areas, then call Step with the current point to get the next target index, or -1.
 * Step first looks inside the current zone; failing that, it ranks the neighbouring zones that way
 * by distance and enters the first group that yields a target. The last point remembered per zone
 * survives Clear, so re-entering a zone can return to the same place.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ClickableTerminal;

internal class Steering
{
    /// <summary>
    /// Indices into this list are what Nearest, Step and Remember take and return, so they are only
    /// valid until the next Clear or Add.
    /// </summary>
    internal readonly List<Spot> Targets = new();

    /// <summary>
    /// Scratch buffer for GetWorldCorners, shared by every instance and overwritten on each Add.
    /// </summary>
    private static readonly Vector3[] Corners = new Vector3[4];
    /// <summary>
    /// Kept across Clear, and matched to targets by position rather than index, so it still works
    /// after the list is rebuilt.
    /// </summary>
    private readonly Dictionary<Zone, Vector2> lastIn = new();
    /// <summary>
    /// Scratch map rebuilt on every NextZones call.
    /// </summary>
    private readonly Dictionary<Zone, Rect> areas = new();
    private readonly Dictionary<Zone, Rect> given = new();

    private class Group
    {
        /// <summary>
        /// Distance of the first zone in the group, which later zones are measured against.
        /// </summary>
        internal float Gap;
        internal readonly List<Zone> Zones = new();
    }

    /// <summary>
    /// lastIn is deliberately left intact here.
    /// </summary>
    internal void Clear()
    {
        Targets.Clear();
        given.Clear();
    }

    // Sets a zone's area explicitly, converted from `space` into the frame's own space.
    internal void Area(RectTransform frame, RectTransform space, Rect area, Zone zone)
    {
        Vector3 a = frame.InverseTransformPoint(space.TransformPoint(area.min));
        Vector3 b = frame.InverseTransformPoint(space.TransformPoint(area.max));
        // Min/max reordering keeps the rect valid even if the conversion flips or rotates the
        // axes.
        given[zone] = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
    }

    // A point a fraction of the way along the rect's width, at its vertical centre.
    internal void Add(RectTransform frame, RectTransform rect, Zone zone, float along = 0.5f)
    {
        // Null or inactive rects add nothing, so hidden controls never become targets.
        if (rect == null || !rect.gameObject.activeInHierarchy) return;
        Rect r = rect.rect;
        Add(frame, rect, new Vector2(Mathf.Lerp(r.xMin, r.xMax, along), r.center.y), zone);
    }

    internal void Add(RectTransform frame, RectTransform rect, Vector2 point, Zone zone)
    {
        rect.GetWorldCorners(Corners);          // bottom-left, top-left, top-right, bottom-right
        // Only opposite corners 0 and 2 are used, so the bounds are the axis-aligned box of those
        // two points in frame space.
        Vector3 a = frame.InverseTransformPoint(Corners[0]), b = frame.InverseTransformPoint(Corners[2]);
        Targets.Add(new Spot
        {
            Point = frame.InverseTransformPoint(rect.TransformPoint(point)),
            Bounds = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)),
            Zone = zone
        });
    }

    /// <summary>
    /// Records the target's point as the re-entry point for its zone.
    /// </summary>
    internal void Remember(int target) { lastIn[Targets[target].Zone] = Targets[target].Point; }

    // ------------------------------------------- which target and which zone

    internal int Nearest(Vector2 point, bool skipHeader)
    {
        // Returns -1 for an empty list; on equal distances the earlier index wins because the
        // comparison is strict.
        int best = -1;
        for (int i = 0; i < Targets.Count; i++)
            if (!skipHeader || Targets[i].Zone != Zone.Top)
                if (best < 0 || (Targets[i].Point - point).sqrMagnitude < (Targets[best].Point - point).sqrMagnitude)
                    best = i;
        return best;
    }

    internal Zone? ZoneAt(Vector2 point)
    {
        int i = Nearest(point, false);
        return i < 0 ? null : Targets[i].Zone;
    }

    // The nearest target along `direction` in the current zone, or otherwise the best entry point
    // into the closest neighbouring zones in that direction.
    internal int Step(Vector2 from, Vector2 direction, float sameLine)
    {
        Zone? here = ZoneAt(from);
        if (here == null) return -1;

        // Only zones other than List and App may fall back to diagonal moves inside the zone.
        int got = Pick(from, direction, here.Value, sameLine, here.Value != Zone.List && here.Value != Zone.App);
        if (got >= 0) return got;

        foreach (var group in NextZones(here.Value, direction))
        {
            got = Enter(group.Zones, from, direction);
            if (got >= 0) return got;
        }
        return -1;
    }

    private int Pick(Vector2 from, Vector2 direction, Zone zone, float sameLine, bool slanted)
    {
        // Swapping the components gives a perpendicular axis for an axis-aligned direction; its
        // sign does not matter because only absolute values are used.
        Vector2 across = new(direction.y, direction.x);
        bool vertical = direction.y != 0;

        // For vertical moves, end becomes the distance to the nearest row beyond sameLine, so the
        // choice is limited to that next row.
        float end = float.MaxValue;
        if (vertical)
            foreach (var s in Targets)
            {
                float along = Vector2.Dot(s.Point - from, direction);
                if (s.Zone == zone && along > sameLine && along < end) end = along;
            }

        float best = float.MaxValue;
        int idx = -1;
        for (int i = 0; i < Targets.Count; i++)
        {
            if (Targets[i].Zone != zone) continue;
            Vector2 to = Targets[i].Point - from;
            float along = Vector2.Dot(to, direction);
            float offset = Mathf.Abs(Vector2.Dot(to, across));
            // Example with sameLine 10: vertical targets at along 5, 30, 35 and 60 give end 30, so
            // only 30 and 35 qualify and the smaller sideways offset wins. Horizontal moves need
            // at least 1 unit of forward travel and an offset within sameLine.
            bool beyond = vertical ? along > sameLine && along <= end + sameLine : along > 1 && offset <= sameLine;
            float measure = vertical ? offset : along;
            if (beyond && measure < best) { best = measure; idx = i; }
        }
        // The diagonal fallback applies only to horizontal moves in slanted zones.
        if (idx >= 0 || vertical || !slanted) return idx;

        best = float.MaxValue;
        for (int i = 0; i < Targets.Count; i++)
        {
            if (Targets[i].Zone != zone) continue;
            Vector2 to = Targets[i].Point - from;
            float along = Vector2.Dot(to, direction);
            // Sideways offset counts double, so a target 10 across and 20 ahead scores 40.
            float score = Mathf.Abs(Vector2.Dot(to, across)) * 2 + along;
            if (along > sameLine && score < best) { best = score; idx = i; }
        }
        return idx;
    }

    // The zones lying in `direction` from the given one, sorted by distance and grouped where
    // their distances are close together.
    private List<Group> NextZones(Zone from, Vector2 direction)
    {
        areas.Clear();
        // A zone's area is its explicit rect if one was given, otherwise the union of its targets'
        // bounds.
        foreach (Spot s in Targets)
            if (given.TryGetValue(s.Zone, out Rect set))
                areas[s.Zone] = set;
            else
                areas[s.Zone] = areas.TryGetValue(s.Zone, out Rect a) ? Rect.MinMaxRect(Mathf.Min(a.xMin, s.Bounds.xMin), Mathf.Min(a.yMin, s.Bounds.yMin), Mathf.Max(a.xMax, s.Bounds.xMax), Mathf.Max(a.yMax, s.Bounds.yMax)) : s.Bounds;
        var found = new List<Group>();
        if (!areas.TryGetValue(from, out Rect here)) return found;

        bool vertical = direction.y != 0;
        var ahead = new List<KeyValuePair<float, Zone>>();
        foreach (var pair in areas)
        {
            if (pair.Key == from) continue;
            Rect a = pair.Value;
            float along;
            if (vertical)
                along = direction.y < 0 ? here.yMin - a.yMax : a.yMin - here.yMax;
            else
            {
                // Horizontal neighbours must overlap the current zone vertically; vertical
                // neighbours have no such check.
                if (a.yMax <= here.yMin || a.yMin >= here.yMax) continue;
                along = direction.x > 0 ? a.xMin - here.xMax : here.xMin - a.xMax;
            }
            // Zones overlapping by less than 2 units still count as ahead.
            if (along > -2f) ahead.Add(new KeyValuePair<float, Zone>(along, pair.Key));
        }
        ahead.Sort((a, b) => a.Key.CompareTo(b.Key));

        foreach (var pair in ahead)
        {
            // Example: distances 0, 3 and 5 form groups {0, 3} and {5}, since 5 − 0 reaches 4.
            if (found.Count == 0 || pair.Key - found[found.Count - 1].Gap >= 4f)
                found.Add(new Group { Gap = pair.Key });
            found[found.Count - 1].Zones.Add(pair.Value);
        }
        return found;
    }

    // Entering a single zone returns to the target last remembered there if it still exists;
    // otherwise the target best facing the direction of travel is chosen.
    private int Enter(List<Zone> into, Vector2 from, Vector2 direction)
    {
        // A remembered point matches a target within 2 units (squared distance under 4).
        if (into.Count == 1 && lastIn.TryGetValue(into[0], out Vector2 was))
            for (int i = 0; i < Targets.Count; i++)
                if (Targets[i].Zone == into[0] && (Targets[i].Point - was).sqrMagnitude < 4f)
                    return i;

        Vector2 across = new(direction.y, direction.x);
        float best = float.MaxValue;
        int index = -1;
        for (int i = 0; i < Targets.Count; i++)
        {
            if (!into.Contains(Targets[i].Zone)) continue;
            Vector2 to = Targets[i].Point - from;
            float along = Vector2.Dot(to, direction);
            // Targets behind get a large penalty. Example: offset 20 and along 50 scores 35, which
            // beats offset 0 and along 120 at 36.
            float score = Mathf.Abs(Vector2.Dot(to, across)) + Mathf.Abs(along) * 0.3f + (along < 0 ? 100000 : 0);
            if (score < best) { best = score; index = i; }
        }
        return index;
    }
}
