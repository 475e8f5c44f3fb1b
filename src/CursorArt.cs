using System;
using UnityEngine;
using UnityEngine.UI;

namespace ClickableTerminal
{
    // Pointer pictures, drawn from rows of characters: X is black, o white, anything else clear; each cell 8 px
    internal static class CursorArt
    {
        // The arrow, black-edged
        private static readonly string[] Rows =
        {
            "X           ",
            "XX          ",
            "XoX         ",
            "XooX        ",
            "XoooX       ",
            "XooooX      ",
            "XoooooX     ",
            "XooooooX    ",
            "XoooooooX   ",
            "XooooooooX  ",
            "XoooooooooX ",
            "XooooooXXXXX",
            "XoooXooX    ",
            "XooX XooX   ",
            "XoX  XooX   ",
            "XX    XooX  ",
            "X     XooX  ",
            "       XX   "
        };

        // An open hand: four fingers up, the palm below (9x11 cells)
        private static readonly string[] HandRows =
        {
            "   o o   ",
            " o o o   ",
            " o o o o ",
            " o o o o ",
            " ooooooo ",
            "oooooooo ",
            "ooooooooo",
            " oooooooo",
            " ooooooo ",
            "  ooooo  ",
            "  ooooo  "
        };

        // A map pin, point down: the round head above, the point under it
        private static readonly string[] PinRows =
        {
            "  ooooo  ",
            " ooooooo ",
            "ooo   ooo",
            "ooo   ooo",
            "ooo   ooo",
            " ooooooo ",
            "  ooooo  ",
            "   ooo   ",
            "   ooo   ",
            "    o    ",
            "    o    "
        };

        // A padlock: the shackle up top, its two legs over the wide body
        private static readonly string[] LockRows =
        {
            "  ooooo  ",
            " oo   oo ",
            " oo   oo ",
            " oo   oo ",
            "ooooooooo",
            "ooooooooo",
            "oooo oooo",
            "oooo oooo",
            "ooooooooo",
            "ooooooooo",
            "ooooooooo"
        };

        /// <summary>
        /// Each picture is drawn on first use and kept. A destroyed texture compares equal to null
        /// in Unity, so it is drawn again.
        /// </summary>
        internal static Texture2D Pin() => pin != null ? pin : (pin = Draw(PinRows));
        internal static Texture2D Padlock() => padlock != null ? padlock : (padlock = Draw(LockRows));

        private static Texture2D arrow, hand, pin, padlock;
        internal static Texture2D Arrow() => arrow != null ? arrow : (arrow = Draw(Rows));
        internal static Texture2D Hand() => hand != null ? hand : (hand = Draw(HandRows));

        private static Texture2D Draw(string[] rows)
        {
            // Every row must be at least as long as the first. A shorter row throws in the column
            // loop, and any extra characters in a longer row are ignored.
            var width = rows[0].Length;
            var height = rows.Length;
            // The arrow, 12 by 18 cells, becomes 14 * 8 = 112 by 20 * 8 = 160 pixels, border
            // included.
            var size = (width + 2) * 8;
            var tall = (height + 2) * 8;
            // A clear border of one cell around the picture; clear black where the picture has black edges, clear white
            // otherwise, so the filtered edges fade towards the picture's own outline colour
            var outside = Array.Exists(rows, row => row.IndexOf('X') >= 0) ? new Color(0f, 0f, 0f, 0f) : new Color(1f, 1f, 1f, 0f);
            var pixels = new Color[size * tall];
            for (var i = 0; i < pixels.Length; i++)
                pixels[i] = outside;
            for (var row = 0; row < height; row++)
            {
                var line = rows[height - 1 - row];   // rows read top-down, textures bottom-up
                for (var col = 0; col < width; col++)
                {
                    // Any other character, spaces included, keeps the clear outside colour.
                    if (line[col] == 'X' || line[col] == 'o')
                    {
                        var color = line[col] == 'X' ? Color.black : Color.white;
                        for (var dy = 0; dy < 8; dy++)
                            for (var dx = 0; dx < 8; dx++)
                                pixels[((row + 1) * 8 + dy) * size + (col + 1) * 8 + dx] = color;
                    }
                }
            }
            // Mipmaps with trilinear filtering keep a scaled-down pointer smooth. Clamp stops the
            // edges from sampling the opposite side.
            var texture = new Texture2D(size, tall, TextureFormat.RGBA32, true) { filterMode = FilterMode.Trilinear, wrapMode = TextureWrapMode.Clamp };
            texture.SetPixels(pixels);
            texture.Apply(true);
            return texture;
        }
    }

    // An on-screen button with its own geometry: a rectangle in `Space`'s own units; `Click` fires on a left click inside it
    internal class HotSpot
    {
        internal RectTransform Space;
        internal Rect Area;
        internal Action Click, AltClick;
        // The pointer over this spot, and the wheel turned over it
        internal Action Hover;
        internal Action<bool> Scroll;
        // Press and drag: the pointer's position in this spot's own units while the button is held
        internal Action<Vector3> Drag;
        // The button went down or came up over this spot
        internal Action<bool> Holding;
    }
}
