using UnityEngine;

namespace ClickableTerminal;

/// <summary>
/// The parts of the screen the controller and the arrow keys step between. The first is the
/// buttons along the top of the frame, which a snap to the nearest entry passes over.
/// </summary>
internal enum Zone { Top, List, App, Bar, Panel, Tabs, Window }

/// <summary>One thing the steering can step to: where the pointer lands, the box it is in, and its zone.</summary>
internal struct Spot
{
    internal Vector2 Point;
    internal Rect Bounds;
    internal Zone Zone;
}
