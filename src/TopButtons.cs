using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal;

/// <summary>
/// The buttons along the top of the terminal's frame, right to left: + and - (the page's text size, while a
/// page of ours is up), MENU, BACK, and the CONTINUE or BACK TO button of a page that leads on.
/// </summary>
internal class TopButtons
{
    internal readonly HotSpot Back = new(), Menu = new(), Smaller = new(), Bigger = new(), Continue = new();

    // In the order a point is tested against them.
    private readonly HotSpot[] all;
    private readonly TMP_Text like;
    private readonly Dictionary<HotSpot, (Image box, RectTransform outline, TextMeshProUGUI label)> drawn = new();

    internal TopButtons(RectTransform frame, TMP_Text text)
    {
        like = text;
        // Back is tested first, so it wins where buttons overlap.
        all = new[] { Back, Menu, Smaller, Bigger, Continue };
        // Creation order sets sibling order, so later boxes draw over earlier ones.
        foreach (HotSpot spot in new[] { Bigger, Smaller, Menu, Back, Continue })
        {
            Image box = Ui.NewBox("ClickableTerminalButton", frame);
            // The thickness is never below 1: a font size of 10 gives 0.8, which is raised to 1.
            RectTransform outline = Ui.NewOutline("Frame", box.rectTransform, Mathf.Max(1, text.fontSize * 0.08f));
            TextMeshProUGUI label = Ui.NewText("Label", box.rectTransform, text, text.fontSize * 0.7f);
            label.alignment = TextAlignmentOptions.Center;
            label.enableWordWrapping = false;
            Ui.Stretch(label.rectTransform);
            // Space is set here for every button, so Targets and At never meet a null Space.
            spot.Space = box.rectTransform;
            drawn[spot] = (box, outline, label);
            // All are hidden until Show places them.
            Ui.SetActive(box, false);
        }
    }

    /// <summary>Shows the buttons that apply now, laid out from the frame's top right corner.</summary>
    internal void Show(bool back, bool menu, string continueLabel, bool pageShown, Color colour)
    {
        // With a font size of 20 this gives a button height unit of 14, a gap of 5.6 and a first
        // inset of 8.4 from the right.
        float size = like.fontSize * 0.7f, gap = size * 0.4f;
        float right = size * 0.6f;
        // The call order is the layout order, right to left. Each call returns the right edge for
        // the next button.
        right = Place(Bigger, pageShown, "+", right, size, gap, colour);
        right = Place(Smaller, pageShown, "-", right, size, gap, colour);
        right = Place(Menu, menu, "MENU", right, size, gap, colour);
        right = Place(Back, back, "BACK", right, size, gap, colour);
        // Continue is leftmost, so its returned edge is not needed.
        Place(Continue, continueLabel != null, continueLabel, right, size, gap, colour);
    }

    private float Place(HotSpot spot, bool shown, string label, float right, float size, float gap, Color colour)
    {
        var (box, outline, text) = drawn[spot];
        Ui.SetActive(box, shown);
        // A hidden button takes no room, so the next one shifts right into its place.
        if (!shown) return right;
        text.text = label;
        text.color = colour;
        box.color = new Color(colour.r, colour.g, colour.b, 0.08f);
        Ui.TintOutline(outline, colour);
        // This pads the label by 0.6 of size on each side. The box is 1.6 × size tall and sits 0.3
        // × size below the top.
        float width = text.GetPreferredValues(label).x + size * 1.2f;
        Kit.PlaceRight(box.rectTransform, right, size * 0.3f, width, size * 1.6f);
        spot.Area = box.rectTransform.rect;
        return right + width + gap;
    }

    /// <summary>The button shown under a world point, if any.</summary>
    internal HotSpot At(Vector3 world)
    {
        foreach (HotSpot spot in all)
            if (Under(spot, world)) return spot;
        return null;
    }

    /// <summary>Whether a button is shown and the world point is on it.</summary>
    internal static bool Under(HotSpot spot, Vector3 world) =>
        spot?.Space != null && MenuView.Under(spot.Space, world);

    /// <summary>The shown buttons, for the steering, in the top zone.</summary>
    internal void Targets(RectTransform frame, Steering steering)
    {
        // activeInHierarchy leaves out hidden buttons, and all of them while the frame itself is
        // inactive.
        foreach (HotSpot spot in all)
            if (spot.Space.gameObject.activeInHierarchy) steering.Add(frame, spot.Space, Zone.Top);
    }
}
