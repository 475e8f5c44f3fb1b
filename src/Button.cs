using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

/// <summary>A drawn button: its parts, and the press that goes with them.</summary>
internal class Button
{
    internal Image Box;
    internal RectTransform Frame;
    internal TextMeshProUGUI Text;
    internal RawImage Marker;
    internal Image Picture;

    /// <summary>
    /// With no box, the label's own rectangle stands in, so a button made only of text still has a
    /// place and a shown state.
    /// </summary>
    internal RectTransform Rect => Box != null ? Box.rectTransform : Text.rectTransform;
    internal bool Shown => Rect.gameObject.activeInHierarchy;

    internal readonly HotSpot Spot = new();
}

/// <summary>
/// A pool of buttons that only ever grows, with Start/Next/Done around a loop - the way
/// every pane in this mod hands out what it draws and quietly hides what it did not use.
/// </summary>
internal class Buttons
{
    private readonly Kit kit;
    private readonly RectTransform parent;
    private readonly string name;
    private readonly float fontSize;

    internal readonly System.Collections.Generic.List<Button> All = new();
    internal int Used { get; private set; }

    internal Buttons(Kit kit, RectTransform parent, string name, float fontSize)
    {
        this.kit = kit;
        this.parent = parent;
        this.name = name;
        this.fontSize = fontSize;
    }

    internal void Start() => Used = 0;

    internal Button Next()
    {
        // A new button is built only when every pooled one is already handed out this round; old
        // ones are reused, never destroyed.
        if (Used == All.Count) All.Add(kit.Button(name, parent, fontSize));
        return All[Used++];
    }

    internal void Done()
    {
        // Everything past Used went unused this round: it is hidden and loses its click, so a
        // press left over from an earlier round cannot fire.
        for (int i = Used; i < All.Count; i++)
        {
            Ui.SetActive(All[i].Box, false);
            All[i].Spot.Click = null;
        }
    }
}
